namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// Model that can present others models.
    /// </summary>
    /// <typeparam name="T">Model type this presenter can present.</typeparam>
    public interface IPresentModel<in T>
    {
        /// <summary>
        /// Present.
        /// </summary>
        /// <param name="item">The item.</param>
        void Show(T item);
    }
}
