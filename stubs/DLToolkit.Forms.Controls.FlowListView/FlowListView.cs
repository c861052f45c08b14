// Stand-in for the DLToolkit.Forms.Controls.FlowListView package: a ListView showing FlowItemsSource one item a row through FlowColumnTemplate, forwarding ItemTapped to FlowItemTapped.
using System;
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public enum FlowColumnExpand { Proportional }

    public class FlowListView : ListView
    {
        public FlowListView()
        {
            ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)FlowColumnTemplate.CreateContent() });
            ItemTapped += (s, e) => FlowItemTapped?.Invoke(this, e);
        }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;
        public DataTemplate FlowColumnTemplate { get; set; }
        public IList FlowItemsSource { get => (IList)ItemsSource; set => ItemsSource = value; }
        /// <summary>
        /// Ignored in this stub, unlike the real control, which puts this many items in each row.
        /// </summary>
        public int FlowColumnCount { get; set; }
        public Color FlowRowBackgroundColor { get; set; }
        public bool FlowUseAbsoluteLayoutInternally { get; set; }
        public FlowColumnExpand FlowColumnExpand { get; set; }
    }
}
