/*
 * Immutable event data for TitleElementStateHandler and the element callbacks of IScriptBase:
 * element name and index, a task id, a global time and a text, set once by the constructor.
 */
using System;


namespace PritaRo.IScripting
{
	[Serializable]
	public  class TitleElementStateEvenArgs : EventArgs
	{
		public String Text { get; private set; }

		public double GlobalTime { get; private set; }

		public int TaskId { get; private set; }

		public int ElementIndex { get; private set; }

		public String ElementName { get; private set; }

		public TitleElementStateEvenArgs(String elementName, int elementIndex, int taskId, double globalTime, String text)
		{
			Text = text;
			GlobalTime = globalTime;
			TaskId = taskId;
			ElementIndex = elementIndex;
			ElementName = elementName;
		}
	}
}
