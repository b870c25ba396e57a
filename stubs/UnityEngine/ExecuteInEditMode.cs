// Stand-in for UnityEngine.ExecuteInEditMode (Unity engine).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
