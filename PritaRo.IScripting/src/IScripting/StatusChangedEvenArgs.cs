/*
 * Immutable event data for StatusChangedHandler: an element's name and index with its old and new
 * integer status, fixed by the constructor through private setters.
 */
using System;


namespace PritaRo.IScripting
{
	[Serializable]
	public class StatusChangedEvenArgs : EventArgs
	{
		public int OldStatus { get; private set; }

		public int NewStatus { get; private set; }

		public int ElementIndex { get; private set; }

		public String ElementName { get; private set; }

		public StatusChangedEvenArgs(String elementName, int elementIndex, int oldStatus, int newStatus)
		{
			OldStatus = oldStatus;
			NewStatus = newStatus;
			ElementIndex = elementIndex;
			ElementName = elementName;
		}
	}
}
