/*
 * Untyped member read and write signatures that take the target object.
 */
namespace TE
{
    public delegate object GenericGetter(object target);
    public delegate void GenericSetter(object target, object value);
}
