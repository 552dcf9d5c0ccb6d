namespace PritaRo.Scripting
{
    /// <summary>
    /// 是否需要填加对后台业务类的方法
    /// </summary>
    /// <param name="sender">引用对象类型</param>
    /// <param name="handled">真：需要提供后台方法 假：不需要</param>
    /// <returns>真：提供字段 假 ：不需要提供字段</returns>
    public delegate bool NeedBackGroundNotifyHandler(object sender,out bool handled);
}
