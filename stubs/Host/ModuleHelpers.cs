// Stand-in for the host application's module helpers: registering services and card index plug-ins in the
// Unity container.
using System;
using System.Windows.Input;
using Sage.PL.Common.Application.ViewModels.SideBars;
using Sage.PL.Common.Interfaces.CardIndex;
using Unity;
using Unity.Lifetime;

namespace Sage.PL.Common.Module.Helpers
{
    /// <summary>A command of the card index of T: its button on the toolbar, its entry in the context menu,
    /// or a menu button filled from the operations of a card index menu.</summary>
    public class CardIndexCommandPlugin<T> : ICardIndexPlugin<T>
    {
        public string Caption { get; set; }
        public string Icon { get; set; }
        public ICommand Command { get; set; }
        public Func<bool> OnToolbar { get; set; }
        public Func<bool> InContextMenu { get; set; }
        public InputGesture[] Gestures { get; set; }
        public string CardIndexName { get; set; }
        public string MenuName { get; set; }
    }

    public static class UnityContainerExtensions
    {
        /// <summary>Registers the mapping, with the given lifetime or a new object for each resolve.</summary>
        public static IUnityContainer RegisterTypeWithOurPolicy<TFrom, TTo>(this IUnityContainer container, ITypeLifetimeManager lifetimeManager = null)
            where TTo : TFrom
        {
            return lifetimeManager == null ? container.RegisterType<TFrom, TTo>() : container.RegisterType<TFrom, TTo>(lifetimeManager);
        }

        public static IUnityContainer RegisterFiltersSideBar<T>(this IUnityContainer container)
        {
            return container.RegisterType<ICardIndexPlugin<T>, SideBarFiltersViewModel<T>>(nameof(SideBarFiltersViewModel<T>));
        }

        public static IUnityContainer RegisterCommandPlugin<T>(this IUnityContainer container, string caption, string icon, ICommand command,
            Func<bool> onToolbar = null, Func<bool> inContextMenu = null, params InputGesture[] gestures)
        {
            return container.RegisterInstance<ICardIndexPlugin<T>>(caption, new CardIndexCommandPlugin<T>
            {
                Caption = caption,
                Icon = icon,
                Command = command,
                OnToolbar = onToolbar ?? (() => true),
                InContextMenu = inContextMenu ?? (() => false),
                Gestures = gestures
            });
        }

        public static IUnityContainer RegisterCommandPluginSeparator<T>(this IUnityContainer container, string name, string caption, string icon,
            ICommand command, Func<bool> onToolbar, Func<bool> inContextMenu)
        {
            return container.RegisterInstance<ICardIndexPlugin<T>>(name, new CardIndexCommandPlugin<T>
            {
                Caption = caption,
                Icon = icon,
                Command = command,
                OnToolbar = onToolbar,
                InContextMenu = inContextMenu,
                Gestures = new InputGesture[0]
            });
        }

        public static IUnityContainer RegisterCommandPluginWithMenu<T>(this IUnityContainer container, string caption, string icon,
            string cardIndexName, string menuName)
        {
            return container.RegisterInstance<ICardIndexPlugin<T>>(caption, new CardIndexCommandPlugin<T>
            {
                Caption = caption,
                Icon = icon,
                CardIndexName = cardIndexName,
                MenuName = menuName,
                OnToolbar = () => true,
                InContextMenu = () => false,
                Gestures = new InputGesture[0]
            });
        }
    }
}
