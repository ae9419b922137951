using System;
using System.IO;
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

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, Flags).SetValue(target, value);
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, Flags).Invoke(target, args);
    }
}

/// <summary>
/// Gives each test a folder of its own for the files it makes.
/// </summary>
public abstract class FolderTest : IDisposable
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "wt-" + Guid.NewGuid().ToString("N"));

    protected FolderTest()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    protected string Write(string name, byte[] bytes)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }
}
