// Phone SDK namespaces that the data layer's files import and take no type from; off the phone (tests/) they
// are declared empty so that those using lines resolve.
namespace Microsoft.Phone.Data.Linq.Mapping { }

namespace Microsoft.Phone.Tasks { }
