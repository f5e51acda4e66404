/// <summary>
/// A parameterless delegate with no return value, declared in the global namespace.
/// </summary>
public delegate void VoidDelegate();
