namespace SyvaNix.WelraTro.Cloud
{
    /// <summary>
    /// Wraps the argument of a server script call, which reads it as "Args".
    /// </summary>
    public class ArgumentsContainer<T>
    {
        public T Args { get; }

        public ArgumentsContainer(T args)
        {
            Args = args;
        }
    }
}
