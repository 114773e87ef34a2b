// Stand-ins for the MvvmCross Messenger and File plugins and for value converters: a messenger
// hub with subscription tokens, a file store mapping names under one folder, and typed value
// converters with a registry that bindings look them up in by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
    public enum MvxReference
    {
        Weak,
        Strong
    }

    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    public sealed class MvxSubscriptionToken
    {
        internal MvxSubscriptionToken(Type messageType, Delegate action)
        {
            MessageType = messageType;
            Action = action;
        }

        internal Type MessageType { get; private set; }
        internal Delegate Action { get; private set; }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>
    /// Delivers each message on the publishing thread to every subscription of its type held at
    /// that moment.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        readonly List<MvxSubscriptionToken> _subscriptions = new List<MvxSubscriptionToken>();

        /// <summary>
        /// The reference and tag arguments are ignored in this stub, so each subscription stays
        /// until Unsubscribe removes it, unlike MvvmCross, where a Weak subscription holds its
        /// action weakly and can be dropped once nothing else keeps that action alive.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            var token = new MvxSubscriptionToken(typeof(TMessage), deliveryAction);
            lock (_subscriptions)
                _subscriptions.Add(token);
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            lock (_subscriptions)
                _subscriptions.Remove(subscriptionToken);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<MvxSubscriptionToken> receivers;
            lock (_subscriptions)
                receivers = _subscriptions.Where(s => s.MessageType == typeof(TMessage)).ToList();
            foreach (var receiver in receivers)
                ((Action<TMessage>)receiver.Action)(message);
        }
    }
}

namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        string NativePath(string path);
    }

    public class MvxFileStore : IMvxFileStore
    {
        readonly string _basePath;

        public MvxFileStore(string basePath)
        {
            _basePath = basePath;
        }

        public string NativePath(string path)
        {
            return Path.Combine(_basePath, path);
        }
    }
}

namespace MvvmCross.Platform.Converters
{
    /// <summary>
    /// This stub declares only Convert; the IMvxValueConverter of MvvmCross also has ConvertBack,
    /// which two-way bindings call.
    /// </summary>
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value == null ? default(TFrom) : (TFrom)value, targetType, parameter, culture);
        }

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string converterName);
    }

    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterLookup, IMvxValueConverterRegistry
    {
        readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            _converters[name] = converter;
        }

        public IMvxValueConverter Find(string converterName)
        {
            IMvxValueConverter converter;
            return _converters.TryGetValue(converterName, out converter) ? converter : null;
        }
    }
}
