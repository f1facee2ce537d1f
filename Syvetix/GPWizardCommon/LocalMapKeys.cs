/*
 * Holds a key made of a state and a local code, plus a subclass that adds a local ID. Sorting and
 * equality use only State and LocalCode. Because of that, ArrayList lookups treat two LocalTaxID
 * objects that differ only in LocalID as the same entry.
 */
using System;

namespace Syvetix.GPWizardCommon
{
	public class LocalMapKey : IComparable
	{
		private string state;
		private string localcode;

		public LocalMapKey(){}

		public LocalMapKey(string state, string localcode)
		{
			this.state = state;
			this.localcode = localcode;
		}

		//Public Properties
		public string State 
		{
			get{return this.state;}
			set{state = value;}
		}

		public string LocalCode 
		{
			get{return this.localcode;}
			set{localcode = value;}
		}

		//Public Methods
		public override string ToString()
		{
			return State + "~" + LocalCode;
		}

		//IComparable
		public int CompareTo(object o)
		{
			if (o is LocalMapKey) //Has to be an LocalMapKey.
			{				
				LocalMapKey mine = (LocalMapKey)o;

				// Orders by State first, then by LocalCode; for example ("OH","Columbus") against
				// ("OH","Akron") has equal states, so the result is the positive LocalCode
				// comparison.
				if (this.State.CompareTo(mine.State) == 0)
					return this.LocalCode.CompareTo(mine.LocalCode);
				else
					return this.State.CompareTo(mine.State);
			}
			else
				return this.ToString().CompareTo(o.ToString());
		}

		public override bool Equals(object o)
		{
			LocalMapKey key = (LocalMapKey)o;
			return this.State == key.State && this.LocalCode == key.LocalCode;
		}

		public override int GetHashCode()
		{
			// Hashes the joined text, which for LocalTaxID includes LocalID.
			return this.ToString().GetHashCode();
		}
	}

	public class LocalTaxID : LocalMapKey
	{
		private string localid;

		public LocalTaxID(){}

		public LocalTaxID(string state, string localcode, string localID):base(state, localcode)
		{
			localid = localID;
		}

		public string LocalID 
		{
			get{return this.localid;}
			set{ localid = value;}
		}

		public override string ToString()
		{
			return State + "~" + LocalCode + "~" + LocalID;
		}
	}
}
