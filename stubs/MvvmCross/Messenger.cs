// Stand-in for the MvvmCross 5 Messenger plugin (MvvmCross.Plugins.Messenger): delivers each
// published message to the subscribers of its type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action disposeMe;
        private readonly object[] dependentObjects;

        public MvxSubscriptionToken(Guid id, Action disposeMe, params object[] dependentObjects)
        {
            Id = id;
            this.disposeMe = disposeMe;
            this.dependentObjects = dependentObjects;
        }

        public Guid Id { get; }

        public void Dispose() => disposeMe();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
    }

    /// <summary>
    /// Subscribers are held weakly unless the caller asks for a strong reference (as MvvmCross does);
    /// delivery is on the publisher's thread, in the order of subscription.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Func<object, bool>>> subscriptions = new Dictionary<Type, Dictionary<Guid, Func<object, bool>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));
            var id = Guid.NewGuid();
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(TMessage), out var list))
                    subscriptions[typeof(TMessage)] = list = new Dictionary<Guid, Func<object, bool>>();
                list[id] = reference == MvxReference.Strong || deliveryAction.Target == null
                    ? message => { deliveryAction((TMessage)message); return true; }
                    : Weak(deliveryAction);
            }
            // As MvvmCross' token, it keeps the action (and a closure it runs on) alive while it is held.
            return new MvxSubscriptionToken(id, () => Unsubscribe(typeof(TMessage), id), deliveryAction);
        }

        /// <summary>
        /// As MvvmCross' weak subscription: holds the action's target weakly; once it is collected,
        /// delivery answers false and the subscription is dropped.
        /// </summary>
        private static Func<object, bool> Weak<TMessage>(Action<TMessage> deliveryAction)
        {
            var target = new WeakReference(deliveryAction.Target);
            var method = deliveryAction.Method;
            return message =>
            {
                var alive = target.Target;
                if (alive == null)
                    return false;
                ((Action<TMessage>)Delegate.CreateDelegate(typeof(Action<TMessage>), alive, method))((TMessage)message);
                return true;
            };
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage
        {
            Unsubscribe(typeof(TMessage), mvxSubscriptionId.Id);
        }

        private void Unsubscribe(Type messageType, Guid id)
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(messageType, out var list))
                    list.Remove(id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            List<KeyValuePair<Guid, Func<object, bool>>> toDeliver;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(message.GetType(), out var list))
                    return;
                toDeliver = list.ToList();
            }
            foreach (var deliver in toDeliver)
                if (!deliver.Value(message))
                    Unsubscribe(message.GetType(), deliver.Key);
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (subscriptions)
                return subscriptions.TryGetValue(typeof(TMessage), out var list) && list.Count > 0;
        }
    }
}
