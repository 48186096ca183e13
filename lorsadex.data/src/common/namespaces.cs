// Namespaces that files import without taking a name from them. Another part imports
// lorsadex.util, so it holds a type: a namespace without one does not reach other assemblies.
namespace lorsadex.util { static class Namespace { } }
namespace lorsadex.data.helpers { }
