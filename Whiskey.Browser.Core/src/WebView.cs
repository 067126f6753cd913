using System;
using System.ComponentModel;

namespace Whiskey.Browser.Core
{
    /// <summary>
    /// ウェブビューを表します。
    /// </summary>
    public class WebView : IWebView, INotifyPropertyChanged
    {
        /// <summary>
        /// このウェブビューのインデックスを取得または設定する値を保持します。
        /// </summary>
        private int _index;

        /// <summary>
        /// ファビコンを取得または設定する値を保持します。
        /// </summary>
        private object _icon;

        /// <summary>
        /// 名前を取得または設定する値を保持します。
        /// </summary>
        private string _name;

        /// <summary>
        /// コンテンツを取得または設定する値を保持します。
        /// </summary>
        private object _content;

        /// <summary>
        /// Gets or sets a value that indicates whether currently navigate Web page.
        /// </summary>
        private bool _isNavigating;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebView"/> class. 
        /// </summary>
        /// <param name="icon">Favicon.</param>
        /// <param name="name">Tab name.</param>
        /// <param name="content">The Web page rendering custom controls.</param>
        /// <param name="isNavigating">Whether a Web page is currently loading.</param>
        public WebView(object icon, string name, object content, bool isNavigating)
        {
            // Fields are assigned directly, so construction raises no PropertyChanged. Index is
            // not a parameter and stays 0 until it is set.
            this._icon = icon;
            this._name = name;
            this._content = content;
            this._isNavigating = isNavigating;
        }

        /// <summary>
        /// プロパティが変更されたときに発生するイベントです。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// タブ順序を取得または設定します。
        /// </summary>
        public int Index
        {
            get
            {
                return this._index;
            }
            set
            {
                // The field is stored before the event is raised, so handlers that read Index back
                // see the new value.
                this._index = value;
                // The event is raised on every assignment, even when the value is unchanged. The
                // null check matters because invoking the event with no subscribers throws
                // NullReferenceException.
                if (PropertyChanged != null)
                {
                    // Listeners match changes by this string, so it must equal the property name
                    // exactly. Renaming the property means changing the string too.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Index"));
                }
            }
        }

        /// <summary>
        /// ファビコンを取得または設定します。
        /// </summary>
        public object Icon
        {
            get
            {
                return this._icon;
            }
            set
            {
                // Any object is accepted here, including null, and it is passed through without
                // checks.
                this._icon = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Icon"));
                }
            }
        }

        /// <summary>
        /// 名前を取得または設定します。
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        /// <summary>
        /// コンテンツを取得または設定します。
        /// </summary>
        public object Content
        {
            get
            {
                return this._content;
            }
            set
            {
                // Like Icon, Content takes any object, including null, unchecked.
                this._content = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Content"));
                }
            }
        }

        /// <summary>
        /// 現在Webページを読み込み中かどうかを示す値を取得または設定します。
        /// </summary>
        public bool IsNavigating
        {
            get 
            {
                return _isNavigating; 
            }
            set
            {
                _isNavigating = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsNavigating"));
                }
            }
        }
    }
}
