// Stand-in for the namespace System.Speech.Recognition.SrgsGrammar, which the helper imports but does not use.
namespace System.Speech.Recognition.SrgsGrammar
{
	internal static class SrgsNamespace
	{
	}
}
