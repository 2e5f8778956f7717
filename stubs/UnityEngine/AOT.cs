// Stands in for the Unity engine: AOT.MonoPInvokeCallbackAttribute (marks native callbacks for IL2CPP; nothing to do here).
using System;

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type t) { }
	}
}
