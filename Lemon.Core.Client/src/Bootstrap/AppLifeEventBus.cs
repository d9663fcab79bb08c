/*
 * Relays life events through one Rx subject shared by OnNext and Subscribe; each URI reaches only
 * the observers subscribed when it is sent, with no replay for later ones.
 */
using System;
using System.Reactive.Subjects;

namespace Lemon.Core.Client.Bootstrap
{
    /// <summary>
    /// The application's life events (start, show, close...) as URIs.
    /// </summary>
    public class AppLifeEventBus : IObservable<AppLifeEventBusUri>
    {
        private readonly Subject<AppLifeEventBusUri> _subject = new Subject<AppLifeEventBusUri>();

        public void OnNext(AppLifeEventBusUri uri)
        {
            _subject.OnNext(uri);
        }

        public IDisposable Subscribe(IObserver<AppLifeEventBusUri> observer)
        {
            return _subject.Subscribe(observer);
        }
    }
}
