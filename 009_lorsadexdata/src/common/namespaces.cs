// Namespaces that files import without taking a name from them.
namespace lorsadex.util { }
namespace lorsadex.data.helpers { }
