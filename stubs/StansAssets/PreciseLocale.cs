// Stand-in for Stan's Assets PreciseLocale: the currency symbol of the stand-in store's prices (USD).
public static class PreciseLocale
{
	public static string GetCurrencySymbol() { return "$"; }
}
