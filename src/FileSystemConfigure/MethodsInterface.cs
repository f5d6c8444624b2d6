namespace SettingsConfiguration.FileSystemConfigure
{
    /// <summary>
    /// The methods using for deletion.
    /// </summary>
    public interface MethodsInterface
    {
        /// <summary>
        /// Implementers supply both methods. Neither takes arguments or returns a result.
        /// </summary>
        void Method1();

        void Method2();
        
    }
}
