using System;
using Android.OS;

#if __UNIFIED__
using Android.App;
using Android.Widget;
#else
using Android.App;
using Android.Widget;
#endif

namespace DortaZa
{
    /// <summary>
    /// A base Fragment class with a ListView Control initialized with an Adapter object.
    /// </summary>
    public class ListViewFragment : Android.App.Fragment
    {
		/// <summary>Gets the List-view control of this Fragment.</summary>
		/// <value>The <see cref="Android.Widget.ListView"/> for this Fragment.</value>
		public ListView ListViewControl { get; set; }

        /// <summary>
        /// Handler for an Activity State transition requesting an Activity to go 
        /// into the Resume state (focused).
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var adapter = ListViewControl.Adapter;
                    var lvAdapter = adapter.GetType();
                    var newData = lvAdapter.GetMethod("QueryAdapterData").Invoke(adapter, null);

                    Activity.RunOnUiThread(() =>
                    {
                        lvAdapter.GetProperty("Data").SetValue(adapter, newData);
                        lvAdapter.GetMethod("Update").Invoke(adapter, null);

                        OnListViewRefreshed();
                        System.Action act = () =>
                        {
                            GC.Collect();
                            GC.Collect();
                        };
                        System.Threading.Tasks.Task.Run(act);
                    });
                }
                catch (Exception e) { Android.Util.Log.Warn(nameof(ListViewFragment), "List not refreshed: " + e); }

            });
        }

        /// <summary>
        /// Initializes the ListView control of this Activity from the layout XML.
        /// </summary>
        /// <param name="listView">ListView control from XML Layout.</param>
        /// <param name="adapter">Adapter for servicing the ListView.</param>
        public virtual void InitializeListView(ListView listView, System.Object adapter)
        {
            this.ListViewControl = listView;
            this.ListViewControl.Adapter = (IListAdapter)adapter;
        }

        public virtual void OnListViewRefreshed()
        {

        }
	}
}
