using System.Xml.Serialization;

namespace TE
{
}
