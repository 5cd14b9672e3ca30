// Stand-in for the host application's plug-in framework (WELNEVEL.Framework.Rawe and
// WELNEVEL.Framework.Rawe.Core): plug-in base classes, events between plug-ins, ribbon menu
// controls, plug-in windows and settings. Plain: it does what the plug-in calls and no more.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WELNEVEL.Framework.Rawe
{
    public static class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}

namespace WELNEVEL.Framework.Rawe.Core
{
    /// <summary>The application's visual theme.</summary>
    public enum ThemeType { Europos, Kadastras }

    public interface IPluginInfo { }

    public class PluginEvent
    {
        public PluginEvent(string name) { Name = name; }
        public string Name { get; }
        public IDictionary<string, object> Data { get; } = new Dictionary<string, object>();
    }

    public interface IEventManager
    {
        void RegisterEvent(SinglePlugin plugin, string eventName);
        void RaiseEvent(IPluginInfo sender, PluginEvent pluginEvent);
    }

    /// <summary>Delivers each raised event to every plug-in registered for its name.</summary>
    [Export(typeof(IEventManager))]
    public class EventManager : IEventManager
    {
        private readonly Dictionary<string, List<SinglePlugin>> _receivers = new Dictionary<string, List<SinglePlugin>>();

        public void RegisterEvent(SinglePlugin plugin, string eventName)
        {
            if (!_receivers.TryGetValue(eventName, out var plugins))
                _receivers[eventName] = plugins = new List<SinglePlugin>();
            plugins.Add(plugin);
        }

        public void RaiseEvent(IPluginInfo sender, PluginEvent pluginEvent)
        {
            if (_receivers.TryGetValue(pluginEvent.Name, out var plugins))
                foreach (var plugin in plugins.ToArray())
                    plugin.NotifyEvent(sender, pluginEvent);
        }
    }

    public abstract class SinglePlugin : IPluginInfo, IPartImportsSatisfiedNotification, IDisposable
    {
        [Import]
        protected IEventManager _eventManager = null;

        public abstract string Title { get; }
        public abstract void OnImportsSatisfied();
        public abstract void NotifyEvent(IPluginInfo sender, PluginEvent e);

        protected virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public enum MenuControlType { ApplicationMenuItem, RibbonItem }

    public class MenuControlRegistration
    {
        public string Path { get; set; }
        public int Index { get; set; }
        public MenuControlType MenuType { get; set; }
    }

    /// <summary>A control that a plug-in registers in the host's ribbon or application menu.</summary>
    public abstract class MenuControl
    {
        private static readonly Dictionary<Type, MenuControl> _instances = new Dictionary<Type, MenuControl>();

        public FrameworkElement Control { get; private set; }
        public MenuControlRegistration Registration { get; private set; }

        protected abstract FrameworkElement GetRegistrationControl();
        protected abstract MenuControlRegistration GetRegistration();

        /// <summary>The one instance of that class, made with its control on first use.</summary>
        public static MenuControl GetMenuControl(Type type)
        {
            if (!_instances.TryGetValue(type, out var menuControl))
            {
                menuControl = (MenuControl)Activator.CreateInstance(type);
                menuControl.Control = menuControl.GetRegistrationControl();
                menuControl.Registration = menuControl.GetRegistration();
                _instances[type] = menuControl;
            }
            return menuControl;
        }
    }

    public interface IPluginWindow
    {
        string Title { get; }
        BitmapSource Icon { get; }
        string Description { get; }
        bool CanUserClose { get; }
        bool CanFloat { get; }
        bool IsWindowVisible { get; set; }
    }

    public interface IControlManager
    {
        void ChangeWindowVisibility(IPluginWindow window, bool visible);
    }

    /// <summary>
    /// Shows a plug-in window when asked to; otherwise the window follows its own IsWindowVisible
    /// (which a ribbon toggle sets through its two-way binding before its command runs).
    /// </summary>
    [Export(typeof(IControlManager))]
    public class ControlManager : IControlManager
    {
        public void ChangeWindowVisibility(IPluginWindow window, bool visible)
        {
            if (visible)
                window.IsWindowVisible = true;
            ((UIElement)window).Visibility = window.IsWindowVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>A plug-in's settings. The host raises Updated when they are loaded or changed.</summary>
    public abstract class APluginProperties<T> where T : APluginProperties<T>, new()
    {
        private static T _instance;

        protected APluginProperties()
        {
            _instance = (T)this;
        }

        /// <summary>The instance MEF made, else a new one.</summary>
        public static T Instance => _instance ?? new T();

        public event EventHandler Updated;

        /// <summary>Raises Updated; the host calls it when the settings are loaded or changed.</summary>
        public void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }

        public abstract IPluginInfo GetPluginInfo();
        public abstract UserControl GetControl();
    }

    public static class NotifyPropertyChangedExtensions
    {
        /// <summary>Raises the handler with the name of the property, for the object the lambda reads it from.</summary>
        public static void Raise<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> property)
        {
            var member = (MemberExpression)property.Body;
            handler?.Invoke((member.Expression as ConstantExpression)?.Value, new PropertyChangedEventArgs(member.Member.Name));
        }

        /// <summary>Raises the sender's own PropertyChanged event with the name of the property.</summary>
        public static void Raise<T>(this INotifyPropertyChanged sender, Expression<Func<T>> property)
        {
            for (var type = sender.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    Raise((PropertyChangedEventHandler)field.GetValue(sender), property);
                    return;
                }
            }
        }
    }
}
