namespace PELBEDOR.Core.Portable.Services
{
    public interface IUIStateModel
    {
        /// <summary>
        /// Gets a value indicating whether this instance is UI enabled or disabled.
        /// </summary>
        /// <value><c>true</c> if this instance is UI enabled; otherwise, <c>false</c>.</value>
        bool IsUIEnabled { get; set; }
    }
}
