// Stand-in for the SimpleJSON plug-in: Push.cs imports its namespace and uses nothing from it.
namespace SimpleJSON
{
	internal static class Namespace { }
}
