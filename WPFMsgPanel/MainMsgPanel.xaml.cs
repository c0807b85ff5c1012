/*
 * Hosts the scrolling message area. The constructor builds a NotifyCenterComponent over the
 * MessageContent stack panel and the LoadingPanel. It waits for that component's Loaded event
 * before hooking the scroll viewer and calling Preset, which shows the loading panel and asks the
 * notification source for the latest messages. AddTopMsg feeds lists of numbers to
 * MessageItemNotify and AddBottomMsg feeds NextMessageNotify. Callers chain click callbacks
 * through RegisterMsgClickCallback and drive the panel through OnSettingChange, OnNotify and
 * OnDropAll.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WPFMsgPanel.Utilities;

namespace WPFMsgPanel
{
    /// <summary>
    /// MainMsgPanel.xaml 的互動邏輯
    /// </summary>
    public partial class MainMsgPanel : UserControl
    {
        #region -----   Attributes  -----
        /// <summary>
        /// Owns the data feed and the message rows; it is created in the constructor and used again
        /// only after it raises Loaded.
        /// </summary>
        private NotifyCenterComponent _notifyCenter;
        private int _fullCount;
        private int _msgHeight;
        #endregion


        #region -----   Property    -----
        /// <summary>
        /// Multicast callback; RegisterMsgClickCallback chains onto it and
        /// UnRegisterMsgClickCallback drops every registered action at once.
        /// </summary>
        public Action<int> MsgClickCallback { get; set; }
        public Action<bool> NotifyStateCallback { get; set; }
        
        #endregion

        #region -----   Contructor    -----
        public MainMsgPanel()
        {
            InitializeComponent();
            // Needs the named XAML elements, so it must follow InitializeComponent; the component
            // fills MessageContent with message cards and shows or hides LoadingPanel while data
            // is awaited.
            _notifyCenter = new NotifyCenterComponent(this.MessageContent,this.LoadingPanel);
            // The component raises Loaded only after it has measured one sample card, so Preset
            // cannot run before a row height is known.
            _notifyCenter.Loaded += NotifyCenter_Loaded;
        }
        #endregion


        #region -----   Member Method    -----

        //訊息中心物件繼初始化
        private void NotifyCenter_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the setup below runs only once, even if Loaded is raised
            // again.
            _notifyCenter.Loaded -= NotifyCenter_Loaded;
            MessageScrollBar.ScrollChanged += MessageScrollBar_ScrollChanged;
            // Preset divides the screen height by the measured row height, which is why it waits
            // for this event.
            _notifyCenter.Preset();
        }

        public bool Init()
        {
            return true;
        }
        #region     --- MessageNotify ---
        public void MessageItemNotify(List<Object> notify)
        {
            // A null list is ignored; an empty list still reaches MessageControlCenter.
            if (notify == null) return;
            MessageControlCenter();
        }

        private void MessageControlCenter()
        {
            var offset = MessageScrollBar.VerticalOffset;
            
            
        }

        private void AppendTopMessage(Object msg)
        {

           
        }

        private void Temp_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        #region     -------- ScrollBar --------
        private void MessageScrollBar_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void ProcessByScrollBarTop()
        {
            
        }

        private void ProcessByScrollBarBottom()
        {
            
            

        }
        #endregion
        #endregion

        #region     --- NextMessageNotify ---
        private void NextMessageNotify(List<Object> message)
        {
            
        }

        private void CreateNextMessage()
        {
            
        }

        private void nextMessage_Loaded(object sender, RoutedEventArgs e)
        {
            var sendMessage = sender as MessageBase;
            // Detaches so a message that is loaded again does not call CreateNextMessage a second
            // time.
            sendMessage.Loaded -= nextMessage_Loaded;
            CreateNextMessage();
        } 
        #endregion

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            AddTopMsg();
        }
        #region     --- Tempt Function ---
        private void AddTopMsg()
        {
            var tempInfoList = new List<Object>();
            // Draws ten numbers from the shared tempMsg counter: starting from 0, the first click
            // sends 1 to 10 and the next click sends 11 to 20.
            for(int i=0; i < 10; i++)
            {
                tempMsg++;
                tempInfoList.Add(tempMsg);
            }
            MessageItemNotify(tempInfoList);
            
        }

        private void AddBottomMsg()
        {
            var tempInfoList = new List<Object>();
            // Draws five numbers from the same counter as AddTopMsg, so top and bottom batches do
            // not repeat a value.
            for (int i = 0; i < 5; i++)
            {
                tempMsg++;
                tempInfoList.Add(tempMsg);
            }
            NextMessageNotify(tempInfoList);

        }
        #endregion
        #region     ===   Register Event   ===
        /// <summary>
        /// 訊息區注入訊息按鈕的委派
        /// </summary>
        public void RegisterMsgClickCallback(Action<int> action)
        {
            // The first action is wrapped in a new delegate and later ones are combined with +=,
            // so every registered action runs, in registration order, when the callback is
            // invoked.
            if (MsgClickCallback == null)
            {
                MsgClickCallback = action.Invoke;
            }
            else
            {
                MsgClickCallback += action;
            }
        }

        public void UnRegisterMsgClickCallback()
        {
            // Removes all registered actions together; a single action cannot be removed on its
            // own.
            MsgClickCallback = null;
        }
        #endregion

        #region     ===   Dll Methods    ===
        public event ReadStateDelegate ReadStateEvent;
        public event ClickMsgDelegate ClickMsgEvent;

        /// <summary>
        /// 改變訊息面板設定
        /// </summary>
        public void OnSettingChange(MsgPanelSetting setting)
        {
           
        }

        /// <summary>
        /// OnNotify
        /// </summary>
        public void OnNotify()
        {
            // Shows a modal box, so control returns to the caller only after the user dismisses
            // it.
            MessageBox.Show("DataNotify");
        }
        /// <summary>
        /// OnDropAll
        /// </summary>
        public void OnDropAll()
        {
            MessageBox.Show("DropAllNotify");
        }
        #endregion
        #endregion
        /// <summary>
        /// Running counter shared by AddTopMsg and AddBottomMsg; it only grows, so each batch
        /// continues where the last one stopped.
        /// </summary>
        int tempMsg = 0;
    }
}
