// Stand-in for the AOT attribute of Unity's IL2CPP (AOT.MonoPInvokeCallback): marks a native callback.
using System;

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}
}
