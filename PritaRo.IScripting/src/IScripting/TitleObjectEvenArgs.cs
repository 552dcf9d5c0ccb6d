/*
 * Event data shared by every TitleObjectHandler callback and the title object methods of
 * IScriptBase, passed by ref. EventType and FadeDuration are set only through constructors, while
 * the other values have public setters, so a handler can write results back into the instance the
 * caller passed. Unset strings start empty and numbers at zero.
 */
using System;


namespace PritaRo.IScripting
{
	[Serializable]
	public  class TitleObjectEvenArgs : EventArgs
	{
		#region <<属性>>

		private String _strParam = "";

        public String StrParam
		{
			get { return _strParam; }
			set
			{
				_strParam = value;
				
			}
		}

		private bool _handled;

		public bool Handled
		{
			get { return _handled; }
			set
			{
				_handled = value;
			}
		}

		private String _eventType = "";

		public String EventType
		{
			get { return _eventType; }
		}

		private double _globalTime;

		public double GlobalTime
		{
			get { return _globalTime; }
			set { _globalTime = value; }
		}

		private double _fadeDuration;

		public double FadeDuration
		{
			get { return _fadeDuration; }
		}

		private int _status = 0;

		public int Status
		{
			get { return _status; }
			set { _status = value; }
		}

		private bool _looped = false;

		public bool Loopped
		{
			get { return _looped; }
			set { _looped = value; }
		}

		private double _duration = 0;

		public double Duration
		{
			get { return _duration; }
			set { _duration = value; ; }
		}

		private double _restTime = 0;

		public double RestTime
		{
			get { return _restTime; }
			set { _restTime = value; }
		}

		private double _restTimeAll = 0;

		public double RestTimeAll
		{
			get { return _restTimeAll; }
			set { _restTimeAll = value; }
		}

		#endregion

		#region <<构造>>

		/// <summary>
		/// Leaves every other value at its default: empty StrParam, zero times, status 0, not
		/// looped, not handled.
		/// </summary>
		public TitleObjectEvenArgs(String eventType)
		{
			_eventType = eventType;
		}

		public TitleObjectEvenArgs(String eventType, double globalTime, double fadeDuration)
			: this(eventType)
		{
			_fadeDuration = fadeDuration;

			_globalTime = globalTime;
		}

		/// <summary>
		/// Stores the task string in StrParam, the same field its settable property exposes.
		/// </summary>
		public TitleObjectEvenArgs(String eventType, String task)
			: this(eventType)
		{
			StrParam = task;
		}
		#endregion
	}
}
