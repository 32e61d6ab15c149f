/*
 * Subclasses ListView without adding members; the constructor only calls the base.
 */
namespace NorvaTec.Classes.UI {
    public class NonBounceableListView : ListView {
        public NonBounceableListView() : base() {
            // nothing to do.
        }
    }
}
