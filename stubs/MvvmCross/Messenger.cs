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

        public MvxSubscriptionToken(Guid id, Action disposeMe)
        {
            Id = id;
            this.disposeMe = disposeMe;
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
    /// Subscribers are held until unsubscribed (the plain form of MvvmCross' references); delivery is
    /// on the publisher's thread, in the order of subscription.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Action<object>>> subscriptions = new Dictionary<Type, Dictionary<Guid, Action<object>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));
            var id = Guid.NewGuid();
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(TMessage), out var list))
                    subscriptions[typeof(TMessage)] = list = new Dictionary<Guid, Action<object>>();
                list[id] = message => deliveryAction((TMessage)message);
            }
            return new MvxSubscriptionToken(id, () => Unsubscribe(typeof(TMessage), id));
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
            List<Action<object>> toDeliver;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(message.GetType(), out var list))
                    return;
                toDeliver = list.Values.ToList();
            }
            foreach (var deliver in toDeliver)
                deliver(message);
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (subscriptions)
                return subscriptions.TryGetValue(typeof(TMessage), out var list) && list.Count > 0;
        }
    }
}
