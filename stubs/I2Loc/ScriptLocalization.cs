// Stands in for I2 Localization (I2.Loc.ScriptLocalization): the terms are English source text, so a term translates to itself.
namespace I2.Loc
{
	public static class ScriptLocalization
	{
		public static string Get(string _term)
		{
			return _term;
		}
	}
}
