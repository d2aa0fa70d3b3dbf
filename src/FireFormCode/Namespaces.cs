// The print classes import these namespaces of the FireForm program; this plug-in puts no type in them.
namespace FireForm
{
}

namespace FireFormCode.Exceptions
{
}
