// Stand-in for the ReactiveUI.Fody package (not served here): the attribute that marks the
// auto-properties whose setters the weaver in ../Weaver rewrites to raise property changes.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
