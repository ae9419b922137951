using System.Reflection;
using Xunit;

// WinForms controls are created and used on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Reaches the form's private controls and steps, the way its own event handlers do.
/// </summary>
static class Private
{
    const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;

    public static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, Flags).GetValue(target);
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, Flags).Invoke(target, args);
    }
}
