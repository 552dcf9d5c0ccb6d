/*
 * Lets script code drive one title region. It covers start, stop and abort with times given in
 * seconds, task loading and querying, common alpha, and named properties and sub-properties. Times
 * in seconds are multiplied by _parent.ParentBase.FrameRate to get frame counts for the runtime,
 * and frame counts coming back are divided by the same rate. Most members forward straight to
 * _parent.IRunTime, _parent.Design or _parent.ICommonAlpha. The sub-property members first search
 * _parent.PropertyBag and otherwise use the COM object cast to an ISLTM interface. Start, Stop and
 * Abort lock on the wrapper itself, so those three never overlap for one element.
 */
using System;
using PritaRo.TitleProperties;
using LogotypeLib;
namespace PritaRo.Scripting
{
	/// <summary>
	/// Derives from MarshalByRefObject, so callers in another application domain get a proxy that
	/// calls back into this object rather than a copy of it.
	/// </summary>
	[Serializable]
	public class TitleElementWrapper :	MarshalByRefObject,
										ITitleElementWrapper,
										ITitleCommonAlpha,
										ITitleSubProperties
	{

		#region Number Of Properties

		#region Collection Class

		/// <summary>
		/// Indexer view of the region's design properties. Every read and write goes straight to
		/// _parent.Design by name or by index, and nothing is cached here.
		/// </summary>
		[Serializable]
		public class PropsCollection : MarshalByRefObject
		{
			private readonly TitleElementWrapper outer;
			internal PropsCollection(TitleElementWrapper outer)
			{
				this.outer = outer;
			}

			public int Length
			{
				// Number of design properties, read live from Design.PropertyCount on each call.
				get {return outer._parent.Design.PropertyCount;}
			}

			public Object this[string name]
			{
				get {return outer._parent.Design.get_NProp(name);}
				set {outer._parent.Design.set_NProp(name, value);}
			}

			public Object this[int index]
			{
				get {return outer._parent.Design.get_Prop(index);}
				set {outer._parent.Design.set_Prop(index, value);}
			}

		}

		#endregion

		#endregion

		/// <summary>
		/// Every member reads through this reference, and none checks it for null, so a wrapper
		/// built with null fails on its first use.
		/// </summary>
		private PritaRo.TitleRegionBase	_parent;
		public TitleElementWrapper(PritaRo.TitleRegionBase parent)
		{
			_parent = parent;
		}
		#region ITitleElement Members

		/// <summary>
		/// Returning null gives the remoting lease an unlimited lifetime, so a script's proxy does
		/// not expire while it is idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public string Name
		{
			get { return _parent.Name; }
		}

        /// <summary>
        /// Converts the runtime's frame position to seconds. For example, 250 frames at a frame
        /// rate of 25 gives 10.
        /// </summary>
        public double GlobalTime
        {
            get
            {
                Int32 globalTime, durationTimeAll, durationTimeOne, loops;
                _parent.IRunTime.GetPlayInfo(out globalTime, out durationTimeAll, out durationTimeOne, out loops);
                return (globalTime / _parent.ParentBase.FrameRate);
            }
        }


        /// <summary>
        /// Fills info from one GetPlayInfo call on the runtime. The frame values are divided by the
        /// frame rate, and loopped is true for any non-zero loop count.
        /// </summary>
        public void GetPlayInfo(ref PlayInfoArgs info)
		{
            Int32 globalTime, durationTimeAll, durationTimeOne, loops;
            _parent.IRunTime.GetPlayInfo(out globalTime, out durationTimeAll, out durationTimeOne, out loops);
            System.Double frameRate = _parent.ParentBase.FrameRate;
            info.globalTime = globalTime / frameRate;
            info.duration = durationTimeOne / frameRate;
            info.restTime = durationTimeAll / frameRate;
            info.restTimeAll = durationTimeAll / frameRate;
            info.loopped = loops != 0;
        }

        /// <summary>
        /// Never signalled, so WaitOne(1, false) always runs to its 1 ms timeout. waitStopped uses
        /// it only as a short pause.
        /// </summary>
        System.Threading.ManualResetEvent sleep = new System.Threading.ManualResetEvent(false);
        
        /// <summary>
        /// Note the order of the out arguments (loops, duration, firstStop). Frame values are
        /// converted to seconds, and loopped is true for any non-zero loop count.
        /// </summary>
        public void GetTaskInfo(String task, ETaskType taskType, ref TaskInfoArgs info)
        {
            Int32 duration, loops, firstStop;
            _parent.IRunTime.GetTaskInfoEx(task, taskType, out loops, out duration, out firstStop);
            Double frameRate = _parent.ParentBase.FrameRate;
            info.duration = duration / frameRate;
            info.firstStop = firstStop / frameRate;
            info.loopped = loops != 0;
        }

        /// <summary>
        /// The status as held by the parent's rowStatus. waitStopped polls this property.
        /// </summary>
        public LogotypeLib.MELVETRORunTimeStatus Status
		{
			get
			{
                return _parent.rowStatus;
            }
		}

        /// <summary>
        /// First waits for the element to reach eStopped, but starts whatever waitStopped returns.
        /// The start time's magnitude is rounded up and its sign restored: -0.5 s at 25 fps gives
        /// ceil(12.5) = 13, so -13. The fade length is truncated: 0.5 s gives 12 frames.
        /// </summary>
        public void Start(double tStart, double tFadeDuration)
		{
			lock(this)
			{
                waitStopped();
				int start	= (int)Math.Ceiling(Math.Abs(tStart)*_parent.ParentBase.FrameRate) * Math.Sign(tStart);
                int duration= (int)(tFadeDuration*_parent.ParentBase.FrameRate);

                _parent.IRunTime.Start(start, duration);
			} // lock this
        }

        /// <summary>
        /// Uses the same rounding as Start. When the runtime is an ISLTMTitleChiefElement, its
        /// returned frame count is converted back to seconds and returned. Otherwise a non-negative
        /// tStop is returned unchanged. Any exception is swallowed, and tStop is returned as it
        /// stands at that point.
        /// </summary>
        public double Stop(double tStop, double tFadeDuration)
        {
            try
            {
                lock (this)
                {
                    int stop = (int)Math.Ceiling(Math.Abs(tStop) * _parent.ParentBase.FrameRate) * Math.Sign(tStop);
                    int duration = (int)(tFadeDuration * _parent.ParentBase.FrameRate);

                    ISLTMTitleChiefElement chief = _parent.IRunTime as ISLTMTitleChiefElement;
                    if (chief != null)
                    {
                        return chief.Stop(stop, duration)/ _parent.ParentBase.FrameRate;
                    }
                    else
                    {
                        _parent.IRunTime.Stop(stop, duration);
                        tStop = tStop >= 0 ? tStop : GlobalTime - tStop;
                    }
                } // lock this
            }
            catch (Exception)
            {
            }
            return tStop;
        }

        /// <summary>
        /// The fade length is truncated to whole frames. Any runtime exception is swallowed, so the
        /// caller cannot tell whether the abort took effect.
        /// </summary>
        public void Abort(double tFadeDuration)
		{
            try
            {
                lock (this)
                {
                    int duration = (int)(tFadeDuration * _parent.ParentBase.FrameRate);

                    _parent.IRunTime.Abort(duration);
                } // lock this
            }
            catch (Exception)
            {
            }
		}

		/// <summary>
		/// Returns the runtime's file mask, or an empty string when the runtime call throws.
		/// </summary>
		public string GetTaskMask()
		{
            try
            {
                return _parent.IRunTime.GetFileMask();
            }
            catch (Exception)
            {
            }
			return "";
		}
        /// <summary>
        /// Returns the runtime's TaskName, or an empty string when the call throws.
        /// </summary>
        public String GetTask()
        {
            try
            {
                return _parent.IRunTime.TaskName;
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Unlike GetTask and GetTaskMask, this lets runtime exceptions reach the caller and
        /// returns the runtime's integer result as is.
        /// </summary>
        public int LoadTask(string task, ETaskType taskType)
		{
            return _parent.IRunTime.LoadTaskEx(task, taskType);
		}
        public int AddTask(String task, ETaskType taskType)
        {
            return _parent.IRunTime.AddTask(task, taskType);
        }

        /// <summary>
        /// The runtime takes an integer flag, so true becomes 1 and false becomes 0. Errors are
        /// ignored.
        /// </summary>
        public void SetTaskDummy(bool dummy)
        {
            try
            {
                _parent.IRunTime.SetTaskDummy(dummy ? 1 : 0);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Uses TitleComObject, not IRunTime. It does nothing when that object does not implement
        /// ISLTMTitleRunTime5, and errors are ignored.
        /// </summary>
        public void SetPropertyDummy(string name, bool dummy)
        {
            try
            {
                ISLTMTitleRunTime5 runTime = _parent.TitleComObject as ISLTMTitleRunTime5;
                if (runTime != null)
                {
                    runTime.SetPropertyDummy(name, dummy ? 1 : 0);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Polls Status up to 500 times with a pause of about 1 ms each, so the wait is at least
        /// about half a second when the element never stops. Returns whether the last status read
        /// was eStopped.
        /// </summary>
        public bool waitStopped()
		{
			int count = 500;
			MELVETRORunTimeStatus status = Status;
			while(status != MELVETRORunTimeStatus.eStopped && count-- > 0)
			{
				sleep.WaitOne(1, false);
				status = Status;
			}
			return status == LogotypeLib.MELVETRORunTimeStatus.eStopped;
		}

		public int ChangeTask(string task, ETaskType taskType)
		{
            return _parent.IRunTime.ChangeTask(task, taskType);
		}

        /// <summary>
        /// Shortcut for Props[name], so wrapper["x"] reads and writes the design property named
        /// "x".
        /// </summary>
        public Object this[string name]
        {
            get { return Props[name]; }
            set { Props[name] = value; }
        }

        PropsCollection _props;
		/// <summary>
		/// Created on first use and reused afterwards, all on the same wrapper.
		/// </summary>
		public PropsCollection Props
		{
			get
			{
                if (_props == null) _props = new PropsCollection(this);
                return _props;
			}
		}
        #endregion
        #region ITitleCommonAlpha Members

        /// <summary>
        /// Writes are clamped to 0..255: 300 is stored as 255 and -5 as 0. Reads return the
        /// parent's value unchanged.
        /// </summary>
        int ITitleCommonAlpha.Alpha
		{
			get {return _parent.ICommonAlpha.Alpha;}
			set {_parent.ICommonAlpha.Alpha=System.Math.Min(255, System.Math.Max(0, value));}
		}

        /// <summary>
        /// Uses the same time conversion as Start: the start time's magnitude is rounded up with
        /// its sign kept, and the duration is truncated to frames. The target alpha is clamped to
        /// 0..255.
        /// </summary>
        void ITitleCommonAlpha.Interpolate(double at, double duration, int toAlpha)
		{
			int start = (int)Math.Ceiling(Math.Abs(at)*_parent.ParentBase.FrameRate) * Math.Sign(at);
			int length = (int)(duration*_parent.ParentBase.FrameRate);
			_parent.ICommonAlpha.Interpolate(start,length, System.Math.Min(255, System.Math.Max(0, toAlpha)));
		}

		#endregion

		#region SubProperty
		/// <summary>
		/// First resolves the property by name in PropertyBag. A sub-property found in its
		/// SubPropertyBag is read through GetSubValue, with the value returned in the event args.
		/// Otherwise the COM object is asked by property index and sub-property name. Every other
		/// case ends in the exception.
		/// </summary>
		public object get_SubProp(string propertyName, string subPropertyName)
		{
			int index = _parent.PropertyBag.Properties.IndexOf(propertyName);
			if(index != -1)
			{
				PritaRo.TitleProperties.SubPropertyBag bag = ((PritaRo.TitleProperties.TitlePropertySpec)(_parent.PropertyBag.Properties[index])).SubPropertyBag;
				if(bag != null)
				{
					int subIndex = bag.Properties.IndexOf(subPropertyName);
					if(subIndex != -1)
					{
						ExtendedInterface.Windows.Forms.PropertySpecEventArgs arg =
							new ExtendedInterface.Windows.Forms.PropertySpecEventArgs( bag.Properties[subIndex], null);
						bag.GetSubValue(arg);
						return arg.Value;
					}
					else
					{
						ISLTMTitleSubProperties isub = _parent.TitleComObject as ISLTMTitleSubProperties;
						if(isub != null)
						{
							return isub.get_SubProp(index, subPropertyName);
						}
					}
				}
			}
			throw new System.ApplicationException(string.Format("Error Set SubProperty with name:'{0}.{1}'", propertyName, subPropertyName));
		}

		/// <summary>
		/// Mirrors get_SubProp: a known sub-property is written through SetSubValue, and otherwise
		/// the COM object is used. An unknown property throws. If the property exists but has no
		/// bag, or no COM interface is available, the method returns without writing anything.
		/// </summary>
		public void set_SubProp(string propertyName, string subPropertyName, object val)
		{
			int index = _parent.PropertyBag.Properties.IndexOf(propertyName);
			if(index != -1)
			{
				PritaRo.TitleProperties.SubPropertyBag bag = ((PritaRo.TitleProperties.TitlePropertySpec)(_parent.PropertyBag.Properties[index])).SubPropertyBag;
				if(bag != null)
				{
					int subIndex = bag.Properties.IndexOf(subPropertyName);
					if(subIndex != -1)
					{
						bag.SetSubValue(new ExtendedInterface.Windows.Forms.PropertySpecEventArgs( bag.Properties[subIndex], val));
						return;
					}
					else
					{
						ISLTMTitleSubProperties isub = _parent.TitleComObject as ISLTMTitleSubProperties;
						if(isub != null)
						{
                            // Stores the value in the bag's own entry by name before passing it to
                            // the COM object, so both hold the same value.
                            bag[subPropertyName] = val;
							isub.set_SubProp(index, subPropertyName, val);
							return;
						}
					}
				}
			}
			else
			{
				throw new System.ApplicationException(string.Format("Error Set SubProperty with name:'{0}.{1}'", propertyName, subPropertyName));
			}
		}

		/// <summary>
		/// Needs both the COM sub-property interface and a known property name. If either is
		/// missing, the exception is thrown.
		/// </summary>
		public int GetSubPropCount(string propertyName)
		{
			ISLTMTitleSubProperties isub = _parent.TitleComObject as ISLTMTitleSubProperties;
			int index = _parent.PropertyBag.Properties.IndexOf(propertyName);
			if(isub != null && index != -1)
			{
				return isub.SubPropCount(index);
			}
			throw new System.ApplicationException(string.Format("Error GetSubPropCount with name:'{0}'", propertyName));
		}

        /// <summary>
        /// Does nothing when the property or the sub-property is unknown, or the property has no
        /// sub-properties.
        /// </summary>
        public void SetSubPropertyDummy(string propertyName, string subPropertyName, bool dummy)
        {
            // An unknown property name falls through without effect.
            int index = _parent.PropertyBag.Properties.IndexOf(propertyName);
            if (index != -1)
            {
                TitlePropertySpec spec = (TitlePropertySpec)_parent.PropertyBag.Properties[index];
                // SubpropertiesPresent is checked before SubPropertyBag is touched.
                if (!spec.SubpropertiesPresent) return;
                
                int subIndex = spec.SubPropertyBag.Properties.IndexOf(subPropertyName);
                if (subIndex == -1) return;
                // Sets the flag on the sub-property's spec in the bag. No COM call is made here,
                // unlike SetPropertyDummy.
                SubPropertyBag.SubPropertySpec subSpec = (SubPropertyBag.SubPropertySpec)spec.SubPropertyBag.Properties[subIndex];
                subSpec.SetDummy(dummy);
            }
        }
		#endregion
	}
}
