// Stand-in for the maker's SLTOOLKITLib COM library: the resource holder handed to a project's
// Init; the code calls none of its members.
namespace SLTOOLKITLib
{
    public interface ISLResourceHolder
    {
    }
}
