// Stand-in for the UnityScript runtime libraries (Boo.Lang.Runtime and UnityScript.Lang): not the real ones.
// It holds only the members that the converted game script calls.
using System;
using System.Collections;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		public static string op_Addition(string left, object right) => left + right;
		public static object Coerce(object value, Type toType) => toType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, toType);
	}
}

namespace UnityScript.Lang
{
	public static class UnityRuntimeServices
	{
		public static IEnumerator GetEnumerator(object collection) => ((IEnumerable)collection).GetEnumerator();
		// Writes a changed loop value back to its collection; the loops here run over Transforms, which
		// are references, so there is nothing to write.
		public static void Update(IEnumerator enumerator, object newValue) { }
	}
}
