// Stand-in for the string-hiding layer that the project's code calls (four call forms).
// On the owner's instruction it decodes nothing: a number comes back as its own digits and an
// encrypted marker comes back unchanged. No number or marker is mapped to a readable string.
namespace ttkhap6fItlCkmOJ4w
{
	public static class EXokVoh79jkm8LCy3A
	{
		public static string xXnHeYExGd(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}

namespace StringProtection
{
	public static class StringDecoder
	{
		public static string Decode(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}

public static class AppLibConsts
{
	public static string S(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public static class StringDecryptor
{
	public static string Decrypt(string value) => value;
}
