// Stand-ins for libraries the game's scripts name in a using line only (ArabicSupport, a right-to-
// left text fixer, and ChemistryBasedMaths, a maths library): nothing in them is called.
namespace ArabicSupport
{
	public static class ArabicFixer
	{
	}
}

namespace ChemistryBasedMaths
{
	public static class Maths
	{
	}
}
