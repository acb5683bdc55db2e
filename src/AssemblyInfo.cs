#region Using Directives

using PELTELOR.ElreVia.Core;
using System.Runtime.CompilerServices;

#endregion

[assembly: InternalsVisibleTo("CoreDump.Tests")]
