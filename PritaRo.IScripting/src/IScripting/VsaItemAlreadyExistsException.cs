/*
 * Exception that keeps a reference to an already existing VSA item, readable through ExistingItem;
 * the given name is used only to build the message text.
 */
using System;
using Microsoft.Vsa;

namespace PritaRo.IScripting
{
	[Serializable]
	public class VsaItemAlreadyExistsException : Exception
	{
		#region " Fields "

		protected IVsaItem _item;

		#endregion

		#region " Constructor "

		public VsaItemAlreadyExistsException(IVsaItem item, String itemName)
			: base(String.Format("An item with the name '{0}' already exists.", itemName))
		{
			_item = item;
		}

		#endregion

		#region " Properties "

		public IVsaItem ExistingItem
		{
			get
			{
				return _item;
			}
		}

		#endregion
	}
}
