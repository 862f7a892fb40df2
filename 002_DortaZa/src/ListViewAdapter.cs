using System.Collections.Generic;

#if __UNIFIED__
using Foundation;
using UIKit;
using Android.Widget;
using Android.Views;
using Android.App;
#else
using Android.Widget;
using Android.Views;
using Android.App;
#endif

namespace DortaZa
{
    /// <summary>
    /// A base adapter class that implements the capabilities for serving
    /// a ListView.
    /// </summary>
	public abstract class ListViewAdapter<T> : BaseAdapter<T>
	{
        public readonly Activity ActivityCtx;
        private List<T> _data;

        public List<T> Data { 
			get { return _data; }
			set
			{
                if (_data != null && _data != value)
                    _data.Clear();

                _data = value;
			}
		}

        protected ListViewAdapter(Activity activity)
        { 
            ActivityCtx = activity;
        }

        /// <summary>
        /// Gets the ItemId located at position.
        /// 
        /// For the base implementation, the itemId is the same as the position.
        /// </summary>
        /// <returns>The identifier for the row located at position.</returns>
        /// <param name="position">Row of the ListView.</param>
		public override long GetItemId(int position)
		{
			return position;
		}

        /// <summary>
        /// Gets the item count of the adpater.
        /// </summary>
        /// <value>The count.</value>
		public override int Count
		{
			get { return _data == null ? 0 : _data.Count; }
		}

        /// <summary>
        /// Gets the row at position in the adapter.
        /// </summary>
        /// <param name="index">Index.</param>
		public override T this[int index]
		{
            get { return _data[index]; }
		}

        /// <summary>
        /// Notifies an update to the adapter data
        /// </summary>
		public void Update()
		{
			NotifyDataSetChanged();
		}

        /// <summary>
        /// Gets this adapter's list view row view.
        /// </summary>
        /// <returns>The <see cref="Android.Views.View"/> for the ListView's row.</returns>
        /// <param name="position">Adapter position for the requested row's data.</param>
        /// <param name="convertView">The product of previous operations referencing a row's view.</param>
        /// <param name="parent">Parent.</param>
		public abstract override View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// Queries for new adapter data synchronously.
        /// </summary>
        /// <returns>The adapter data.</returns>
		public virtual List<T> QueryAdapterData()
		{
			return null;
		}

        /// <summary>
        /// Reloads the list view data immediately, synchronously.
        /// This method stalls on the caller's current thread until the data load is complete.
        /// While this method is executing, it is advisable not to call <see cref="Android.Widget.ListView"/> properties, 
        /// methods or auxilliary functions. 
        /// 
        /// The Data property will be set to null unless QueryAdapterData provides return data, 
        /// then Data is updated to this adapter's internal storage, then the view requests its data 
        /// refreshed using Update method. The update process invoked internally by the toolkit 
        /// re-enters the caller's thread and reloads the view's rows.
        /// </summary>
		public virtual void ReloadDataAndUpdate()
		{
            var hadData = (_data != null);
            var newData = this.QueryAdapterData();

            if (hadData && _data != newData)
                _data.Clear();

            _data = newData;
            Update();
		}
	}
}
