/*
 * Declares the callbacks a script object implements for title object events and title element
 * state changes. Every method takes its argument by ref, matching the TitleObjectHandler and
 * TitleElementStateHandler delegates, so an implementation's methods can be subscribed directly to
 * events of those types.
 */
namespace PritaRo.IScripting
{
    public interface IScriptBase
    {
        /// <summary>
        /// All eleven object callbacks share one TitleObjectEvenArgs type, so only the method
        /// called tells which event occurred.
        /// </summary>
        void _root_TitleObjectEventAbort(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventGetLoopped(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventGetTask(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventLoadTask(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventPlayInfo(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventStart(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventStatus(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventStop(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventTaskInfo(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventTaskMask(object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventUnload(object sender, ref TitleObjectEvenArgs e);


        void _root_TitleElementStart(object sender, ref TitleElementStateEvenArgs e);



        void _root_TitleElementFinishing(object sender, ref TitleElementStateEvenArgs e);

       
        void _root_TitleElementStop(object sender, ref TitleElementStateEvenArgs e);


    }
}
