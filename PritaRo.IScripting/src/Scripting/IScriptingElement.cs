/*
 * Declares the delegate types for events between script elements and the code that handles them.
 * Several delegates take their args by ref or return data through out parameters, so a handler can
 * hand values back to the raiser.
 */
namespace PritaRo.Scripting
{
    #region Handlers
    /// <summary>
    /// The handler must assign binProperties before returning, since it is an out parameter.
    /// </summary>
    public delegate void GetPropertiesHandler(object sender, out byte[] binProperties);
    public delegate void StatusChangedHandler(object sender, ref StatusChangedEvenArgs e);
    public delegate void StopTimeChangedHandler(object sender, ref StopTimeChangedEvenArgs e);
    public delegate void TitleElementStateHandler(object sender, ref TitleElementStateEvenArgs e);
    public delegate void TitleObjectHandler(object sender, ref TitleObjectEvenArgs e);

    /// <summary>
    /// When several handlers are attached, a multicast call returns only the last handler's result
    /// and handled value.
    /// </summary>
    public delegate bool GetBoolHandler(object sender, out bool handled);
    public delegate string GetStringHandler(object sender);

    public delegate object GetPropertyValueHandler(object sender, string name, out bool handled);
    public delegate void SetPropertyValueHandler(object sender, string name, object value);

    public delegate void SimpleHandler(object sender);

    public delegate void BackGroundNotifyHandler(object sender, string info);

    #endregion

}
