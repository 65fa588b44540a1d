/*
 * Holds the single options object registered with SRDebugger's options registry once the first
 * scene has loaded. It raises property-change notifications through both its own string-based
 * event and INotifyPropertyChanged. The nested attributes let members of the class be labelled,
 * sorted, ranged and stepped using names scoped to SROptions.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Scripting;
using SRDebugger.Internal;
using SRF.Service;

[Preserve]
// ReSharper disable RedundantExtendsListEntry
public partial class SROptions : INotifyPropertyChanged
// ReSharper restore RedundantExtendsListEntry
{
    private static SROptions _current;

    /// <summary>
    /// Returns null until OnStartup has run.
    /// </summary>
    public static SROptions Current
    {
        get { return _current; }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void OnStartup()
    {
        // The instance is stored before registration, since registration reads it back through
        // Current.
        _current = new SROptions();
        var registry = SRServiceManager.GetService<InternalOptionsRegistry>();
        registry.AddOptionContainer(Current);
    }

#pragma warning disable 0067
    public event SROptionsPropertyChanged PropertyChanged;

#pragma warning restore 067

    /// <summary>
    /// Raises both events for the same name; either may have no subscribers, which is why each is
    /// checked for null.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        // Invoke event two ways
        if (PropertyChanged != null)
        {
            PropertyChanged(this, propertyName);
        }
        if (InterfacePropertyChangedEventHandler != null)
        {
            InterfacePropertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    // ReSharper disable once InconsistentNaming
    private event PropertyChangedEventHandler InterfacePropertyChangedEventHandler;

    /// <summary>
    /// The explicit implementation routes interface subscribers to the private event, so the public
    /// PropertyChanged name stays free for the string-based delegate.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add { InterfacePropertyChangedEventHandler += value; }
        remove { InterfacePropertyChangedEventHandler -= value; }
    }
}

public delegate void SROptionsPropertyChanged(object sender, string propertyName);

public partial class SROptions
{
    /// <summary>
    /// Each nested attribute only forwards its arguments to the matching base attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(string displayName) : base(displayName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : SRDebugger.IncrementAttribute
    {
        public IncrementAttribute(double increment) : base(increment)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : SRDebugger.NumberRangeAttribute
    {
        public NumberRangeAttribute(double min, double max) : base(min, max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class SortAttribute : SRDebugger.SortAttribute
    {
        public SortAttribute(int priority) : base(priority)
        {
        }
    }
}
