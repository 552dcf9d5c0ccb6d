/*
 * Delegate types for the events of IVsaScriptingHost and for title object and title element
 * notifications. The first five take their args by value like standard .NET handlers; the last
 * four take them by ref, so a handler may replace the args object and the caller sees the new
 * instance.
 */
using System;

namespace PritaRo.IScripting
{
	public delegate void ItemRenamedEventHandler(Object sender, ItemRenamedEventArgs e);

	public delegate void NamespacesNeededEventHandler(Object sender, VsaScriptingHostNamespacesNeededEventArgs e);

	public delegate void ScriptingHostEventHandler(Object sender, VsaScriptingHostEventArgs e);

	public delegate void ScriptingHostCompilerExceptionEventHandler(Object sender, VsaScriptingHostCompilerExceptionEventArgs e);

	public delegate void ScriptingHostGlobalItemEventHandler(Object sender, GlogalItemEventArgs e);

	public delegate void TitleObjectHandler(object sender, ref TitleObjectEvenArgs e);

	/// <summary>
	/// 图层元素状态改变事件
	/// </summary>
	public delegate void TitleElementStateHandler(object sender, ref TitleElementStateEvenArgs e);


	public delegate void StopTimeChangedHandler(object sender, ref StopTimeChangedEvenArgs e);


	/// <summary>
	/// 图层元素状态改变事件
	/// </summary>
	public delegate void StatusChangedHandler(object sender, ref StatusChangedEvenArgs e);
}
