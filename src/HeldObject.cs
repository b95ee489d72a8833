/*
 * Wraps a game Object as a holdable stack, one by default.
 */
namespace RPG
{
    public class HeldObject : Holdable
    {
        public Object obj;
        
        public HeldObject(Object obj, int count = 1)
        {
            this.obj = obj;
            this.count = count;
        }
    }
}
