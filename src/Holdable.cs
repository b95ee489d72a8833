/*
 * Base for stackable things; subclasses set count when constructed.
 */
namespace RPG
{
    public abstract class Holdable
    {
        public int count;
    }
}
