using System.Runtime.CompilerServices;

// The tests drive the device streams and modules, most of which are internal.
[assembly: InternalsVisibleTo("LORSADEX.Tests")]
