/*
 * Defines the three Type94x values: Nine41, Nine40 and Empty.
 */
namespace Syvetix.FileBuilder
{
	public enum Type94x {Nine41, Nine40, Empty}

}
