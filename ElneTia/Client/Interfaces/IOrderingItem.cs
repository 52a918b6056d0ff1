namespace ElneTia.Client.Interfaces
{
    /// <summary>
    /// One ordering step over <typeparamref name="T"/>, built by an <see cref="IOrderingFactory{T, TItem}"/>.
    /// </summary>
    public interface IOrderingItem<T>
    {
    }
}
