namespace PritaRo.TitleProperties
{
    /// <summary>
    /// Интерфейс свойства доступного для интерактивного редактирования как число
    /// </summary>
    public interface INumEditable<T>
    {
        T Max { get; }
        T Min { get; }
        /// <summary>
        /// Number of decimal places used when the value is edited.
        /// </summary>
        uint Precision { get; }
        T DefaultValue { get; }
        /// <summary>
        /// Untyped, unlike Min, Max and DefaultValue, which use T.
        /// </summary>
        object Value { get; set; }
    }
}
