/*
 * Lists the handler methods a script class must expose for title-object and title-element events.
 * Each signature, an object sender plus an args parameter passed by ref, matches
 * TitleObjectHandler or TitleElementStateHandler, so a method can be bound directly to those
 * delegates. The eleven title-object handlers receive a TitleObjectEvenArgs, and the three element
 * handlers receive a TitleElementStateEvenArgs.
 */
using System;

namespace PritaRo.Scripting
{
    public interface IScriptBase
    {
        /// <summary>
        /// Because the args are passed by ref, an implementation can replace the whole object, not
        /// only change its settable properties.
        /// </summary>
        void _root_TitleObjectEventAbort(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventGetLoopped(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventGetTask(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventLoadTask(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventPlayInfo(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventStart(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventStatus(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventStop(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventTaskInfo(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventTaskMask(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleObjectEventUnload(Object sender, ref TitleObjectEvenArgs e);
        void _root_TitleElementStart(Object sender, ref TitleElementStateEvenArgs e);
        void _root_TitleElementFinishing(Object sender, ref TitleElementStateEvenArgs e);
        void _root_TitleElementStop(Object sender, ref TitleElementStateEvenArgs e);
    }
}
