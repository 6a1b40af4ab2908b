namespace VelraVel
{
    using System;

    /// <summary>
    /// Command with an untyped parameter
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
