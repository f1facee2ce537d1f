/*
 * Exposes the completion events of a partial SOAP HTTP client for web methods on garnishment rules
 * and fees, SDU info, PSD jurisdictions, local tax codes and registrations. Each event has custom
 * add and remove accessors that forward the handler to its own backing member named by two
 * letters, so every operation keeps a separate subscriber list. The accessors only combine and
 * remove handlers; they call no web method and need no call order.
 */
namespace Syvetix.StandAloneFiler.com.syvetix.www2 {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    public partial class GSService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Adding merges the handler into dc by delegate combination, so a handler added twice
        /// stays in the list twice and runs twice each time dc is invoked.
        /// </summary>
        public event GetWSGarnishmentRegistrationInfo2CompletedEventHandler GetWSGarnishmentRegistrationInfo2Completed {
            add { this.dc += value; }
            // Removing takes out the last occurrence of the handler from dc; removing one that was
            // never added, or a null handler, leaves dc unchanged.
            remove { this.dc -= value; }
        }
        
        public event GetGarnishmentRulesCompletedEventHandler GetGarnishmentRulesCompleted {
            add { this.dd += value; }
            remove { this.dd -= value; }
        }
        
        public event GetGarnishmentFeeRulesCompletedEventHandler GetGarnishmentFeeRulesCompleted {
            add { this.de += value; }
            remove { this.de -= value; }
        }
        
        /// <summary>
        /// The second fee-rules event keeps its handlers in df, apart from de, so a handler added
        /// to GetGarnishmentFeeRulesCompleted is never in this list.
        /// </summary>
        public event GetGarnishmentFeeRules2CompletedEventHandler GetGarnishmentFeeRules2Completed {
            add { this.df += value; }
            remove { this.df -= value; }
        }
        
        public event GetDailyFreqCompletedEventHandler GetDailyFreqCompleted {
            add { this.dg += value; }
            remove { this.dg -= value; }
        }
        
        /// <summary>
        /// GarnishmentSetup2Completed and GarnishmentSetupCompleted use dh and di respectively, so
        /// the two setup variants never share subscribers.
        /// </summary>
        public event GarnishmentSetup2CompletedEventHandler GarnishmentSetup2Completed {
            add { this.dh += value; }
            remove { this.dh -= value; }
        }
        
        public event GarnishmentSetupCompletedEventHandler GarnishmentSetupCompleted {
            add { this.di += value; }
            remove { this.di -= value; }
        }
        
        public event SetGarnishmentsCompletedEventHandler SetGarnishmentsCompleted {
            add { this.dj += value; }
            remove { this.dj -= value; }
        }
        
        public event SetGarnishmentFeesCompletedEventHandler SetGarnishmentFeesCompleted {
            add { this.dk += value; }
            remove { this.dk -= value; }
        }
        
        public event GetSDUInfoCompletedEventHandler GetSDUInfoCompleted {
            add { this.dl += value; }
            remove { this.dl -= value; }
        }
        
        /// <summary>
        /// GetAllSDUInfoCompleted stores into dm, separate from dl used by GetSDUInfoCompleted, so
        /// the single and all-SDU lookups notify different handlers.
        /// </summary>
        public event GetAllSDUInfoCompletedEventHandler GetAllSDUInfoCompleted {
            add { this.dm += value; }
            remove { this.dm -= value; }
        }
        
        public event GetGarTableDescriptionsCompletedEventHandler GetGarTableDescriptionsCompleted {
            add { this.dn += value; }
            remove { this.dn -= value; }
        }
        
        public event GetWSSolHistRegistrationInfoCompletedEventHandler GetWSSolHistRegistrationInfoCompleted {
            add { this.dp += value; }
            remove { this.dp -= value; }
        }
        
        public event GetAllPSDJurisdictionsCompletedEventHandler GetAllPSDJurisdictionsCompleted {
            add { this.dq += value; }
            remove { this.dq -= value; }
        }
        
        public event OfferLTInfoCompletedEventHandler OfferLTInfoCompleted {
            add { this.dr += value; }
            remove { this.dr -= value; }
        }
        
        public event ReportLTInfoCompletedEventHandler ReportLTInfoCompleted {
            add { this.ds += value; }
            remove { this.ds -= value; }
        }
        
        /// <summary>
        /// Handlers for the mappings that require account numbers go to dt, while those for all
        /// mappings go to du below, keeping the two Act 32 lookups separate.
        /// </summary>
        public event GetPaAct32GSLocalTaxCodeMappingsThatRequireAccountNumbersCompletedEventHandler GetPaAct32GSLocalTaxCodeMappingsThatRequireAccountNumbersCompleted {
            add { this.dt += value; }
            remove { this.dt -= value; }
        }
        
        public event GetAllPaAct32GSLocalTaxCodeMappingsCompletedEventHandler GetAllPaAct32GSLocalTaxCodeMappingsCompleted {
            add { this.du += value; }
            remove { this.du -= value; }
        }
        
        /// <summary>
        /// The three brief-local-code events keep their handlers in dv, dw and dy, one member each,
        /// so a subscriber must attach to each variant it wants.
        /// </summary>
        public event GetAllBriefLocalCodes3CompletedEventHandler GetAllBriefLocalCodes3Completed {
            add { this.dv += value; }
            remove { this.dv -= value; }
        }
        
        public event GetAllBriefLocalCodes2CompletedEventHandler GetAllBriefLocalCodes2Completed {
            add { this.dw += value; }
            remove { this.dw -= value; }
        }
        
        public event GetCorrectPAEITFromPSDSCompletedEventHandler GetCorrectPAEITFromPSDSCompleted {
            add { this.dx += value; }
            remove { this.dx -= value; }
        }
        
        public event GetAllBriefLocalCodesCompletedEventHandler GetAllBriefLocalCodesCompleted {
            add { this.dy += value; }
            remove { this.dy -= value; }
        }
        
        public event AllowGSLBetaRegistrationCompletedEventHandler AllowGSLBetaRegistrationCompleted {
            add { this.dz += value; }
            remove { this.dz -= value; }
        }
        
        public event GetGSLocalTaxCodesChangedSinceCompletedEventHandler GetGSLocalTaxCodesChangedSinceCompleted {
            // Like every event here, the handler goes to its own member, eb, unshared with the
            // other events.
            add { this.eb += value; }
            remove { this.eb -= value; }
        }
        
        /// <summary>
        /// The last event forwards to ec the same way, by combining on add and removing on remove.
        /// </summary>
        public event GetGSLocalTaxCodeRowCompletedEventHandler GetGSLocalTaxCodeRowCompleted {
            add { this.ec += value; }
            remove { this.ec -= value; }
        }
    }
}
