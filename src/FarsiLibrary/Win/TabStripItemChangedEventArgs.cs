#region Using directives

	using System;

#endregion


namespace FarsiLibrary.Win
{
	#region +++++++++ class TabStripItemChangedEventArgs  +++++++++++

	/// <summary>
	/// Represents a event data for TabStripItemClosed event.
	/// </summary>
	public class TabStripItemChangedEventArgs : EventArgs
	{
		#region Private Variables

			/// <summary>
			/// Both fields are set only in the constructor and exposed through read-only
			/// properties. Handlers cannot change the item or the change type.
			/// </summary>
			private FATabStripItem itm;

			private FATabStripItemChangeTypes changeType;

		#endregion	// Private Variables


		#region +++++++++++ Constructors ++++++++++++

			/// <summary>
			/// Initializes a new instance of <see cref="TabStripItemChangedEventArgs"/>.
			/// </summary>
			public TabStripItemChangedEventArgs( FATabStripItem item,  FATabStripItemChangeTypes type )
			{
				// Item is stored as given; nothing here rejects null.
				this.changeType = type;
				this.itm = item;
			}//constructor #1

		#endregion	// Constructors 


		#region +++++++++ Properties ++++++++++++

			/// <summary>
			/// Change type
			/// </summary>
			public FATabStripItemChangeTypes ChangeType
			{
				get{ return this.changeType; }
			}//end prop ChangeType


			/// <summary>
			/// Gets changed tabStrip item
			/// </summary>
			public FATabStripItem Item
			{
				get{ return this.itm; }
			}//end prop Item


		#endregion	// Properties

	}//end TabStripItemChangedEventArgs


	#endregion ++++++++ end class TabStripItemChangedEventArgs ++++++

}//end namespace
