/*
 * Immutable event data for StopTimeChangedHandler naming an element by name and index with its new
 * stop time; private setters leave the constructor as the only writer.
 */
using System;


namespace PritaRo.IScripting
{
	[Serializable]
	public  class StopTimeChangedEvenArgs : EventArgs
	{
		public double NewStopTime { get; private set; }

		public int ElementIndex { get; private set; }

		public String ElementName { get; private set; }

		public StopTimeChangedEvenArgs(String elementName, int elementIndex, double newStopTime)
		{
			NewStopTime = newStopTime;
			ElementIndex = elementIndex;
			ElementName = elementName;
		}
	}
}
