/*
 * A single COM-visible object whose lower-case methods page script can call. Each method wraps its
 * own name and arguments in a JsParamsModel and pushes it onto one Subject. Subscribers receive
 * these messages on the dispatcher of the thread that called Subscribe, so calls that arrive off
 * that thread are handled on it. Params is an anonymous object whose property names the subscriber
 * reads back.
 */
using System;
using System.Runtime.InteropServices;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Lemon.Acc.UI.ViewModel
{
    [ComVisible(true)]
    public class JsFuntionsModel
    {
        /// <summary>
        /// The constructor is private, so every caller shares this instance and its one subject.
        /// </summary>
        public static JsFuntionsModel Instance = new JsFuntionsModel();
        private Subject<JsParamsModel> _subject;
        private JsFuntionsModel()
        {
            _subject = new Subject<JsParamsModel>();
        }

        public void Subscribe(Action<JsParamsModel> onNext)
        {
            _subject.ObserveOnDispatcher().Subscribe(onNext);
        }

        public void closeTab(string url, string title)
        {
            _subject.OnNext(new JsParamsModel("closeTab") { Params = new { url = url, title = title } });
        }

        public void createNewTab(string title, string url)
        {
            _subject.OnNext(new JsParamsModel("createNewTab") { Params = new { title = title, url = url } });
        }

        public void showMenuMask(string action)
        {
            _subject.OnNext(new JsParamsModel("showMenuMask") { Params = new { action = action } });
        }

        public void loadTopAccounstInfo()
        {
            _subject.OnNext(new JsParamsModel("loadTopAccounstInfo"));
        }

        public void loadTopUserInfo()
        {
            _subject.OnNext(new JsParamsModel("loadTopUserInfo"));
        }

        public void openWindow(string url)
        {
            _subject.OnNext(new JsParamsModel("openWindow") { Params = new { url = url } });
        }

        public void setSelectedAccount(int asid)
        {
            // The account id is exposed under the name GasID, which is the name the subscriber
            // reads.
            _subject.OnNext(new JsParamsModel("setSelectedAccount") { Params = new { GasID = asid } });
        }

        public void loadMenu()
        {
            _subject.OnNext(new JsParamsModel("loadMenu"));
        }

        public void init()
        {
            _subject.OnNext(new JsParamsModel("init"));
        }

    }
}
