using System.Collections.ObjectModel;

namespace NorvaTec.Classes.Utils
{
    /// <summary>
    /// One group of a grouped list: its key (the header) and its items.
    /// </summary>
    public class BindableGroup<TKey, TItem> : ObservableCollection<TItem>
    {
        public TKey Key { get; }

        public BindableGroup(TKey key, IEnumerable<TItem> items) : base(items)
        {
            Key = key;
        }
    }
}
