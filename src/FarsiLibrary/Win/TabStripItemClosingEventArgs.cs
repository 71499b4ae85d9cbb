#region Using directives

	using System;

#endregion

namespace FarsiLibrary.Win
{
	#region +++++++++++ class TabStripItemClosingEventArgs ++++++++++

	/// <summary>
	/// Represents a event data for TabStripItemClosing event.
	/// </summary>
	public class TabStripItemClosingEventArgs : EventArgs
	{
		#region Private Variables

			private bool _cancel;
			
			private FATabStripItem _item;

		#endregion	// Private Variables


		#region ++++++++++++++ Constructors ++++++++++++

			/// <summary>
			/// Initializes a new instance of <see cref="TabStripItemClosingEventArgs"/> class.
			/// </summary>
			/// <param name="item">TabStrip item</param>
			public TabStripItemClosingEventArgs( FATabStripItem item )
			{
				// Cancel starts false, so closing goes ahead unless some handler sets it to true.
				this._cancel = false;
				this._item = item;
			}//constructor #1


		#endregion	// Constructors 


		#region ++++++++++++ Properties ++++++++++++

			/// <summary>
			/// Gets or sets TabStrip item to close.
			/// </summary>
			public FATabStripItem Item
			{
				get{ return this._item; }
				// Item can be replaced. All handlers share this one object, so later handlers see
				// the replaced item.
				set{ this._item = value; }
			}//end prop Item

			
			/// <summary>
			/// Gets or sets a value indicating wether the closing action must be cancel. Set this to true if you don't allow tab item to be closed.
			/// </summary>
			public bool Cancel
			{
				get{ return this._cancel; }
				// A later handler can set Cancel back to false. The last value written is the one
				// left when the event returns.
				set{ this._cancel = value; }
			}//end prop Cancel

		#endregion	// Properties

	}//end TabStripItemClosingEventArgs


	#endregion ++++++++ TabStripItemClosingEventArgs class ++++++


}//end namespace
