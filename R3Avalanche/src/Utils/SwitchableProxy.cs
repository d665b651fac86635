namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Utility class for creating exchangeable proxy
    /// </summary>
    /// <typeparam name="T">Underlying proxy type</typeparam>
    public class SwitchableProxy<T>
    {
        /// <summary>
        /// Can be replaced at any time, and anyone holding this wrapper sees the new proxy. The
        /// parameterless constructor leaves default(T).
        /// </summary>
        public T Proxy { get; set; }

        public SwitchableProxy() : this(default(T))
        {
        }

        public SwitchableProxy( T proxy )
        {
            this.Proxy = proxy;
        }
    }
}
