/*
 * Connects the notification source to the message panel. On construction it registers for the
 * wrapper's data event and starts a background task that drains a blocking queue, creating each
 * card on the panel's dispatcher. When the panel loads, one sample card is added to measure a row
 * height and then removed before Loaded is raised. Preset must come after that: it shows the wait
 * panel, sizes the request to fill the screen and asks for the latest data. Each delivered item is
 * queued for display and also kept in two lists that GetLastMessage and GetForWardMessage consume
 * from opposite ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using WPFMsgPanel.Interface;
using NotifyCenterCSharpWrapper;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Linq;

namespace WPFMsgPanel.Utilities
{
    public class NotifyCenterComponent:INotifyCenterComponent
    {
        #region Attribution
        private CNotifyCenterCSharpWrapper _notifyCenterWrapper;
        private List<ExampleInfo> _forWardDataList;
        private List<ExampleInfo> _lastDataList;
        private BlockingCollection<ExampleInfo> _tempCollection;
        private List<int> _token;
        private object _isApply;
        private Task _appendTask;
        private StackPanel _messagePanel;
        private DockPanel _waitPanel;

        private int lostMsgIndex = -1;
        private int _msgHeight;
        private int _msgCount;
        #endregion

        #region Constructor and Event

        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate.
        /// </summary>
        public event RoutedEventHandler Loaded=(sender,e)=> { };
        public NotifyCenterComponent(StackPanel messagePanel,DockPanel waitPanel)
        {
            _messagePanel = messagePanel;
            _waitPanel = waitPanel;

            _notifyCenterWrapper = new CNotifyCenterCSharpWrapper();
            _notifyCenterWrapper.Init();
            _notifyCenterWrapper.UpdateListener("0:0");
            _notifyCenterWrapper.GetDataEvent += _notifyCenterWrapper_GetDataEvent;
            
            _forWardDataList = new List<ExampleInfo>();
            _lastDataList = new List<ExampleInfo>();
            _tempCollection = new BlockingCollection<ExampleInfo>();
            _token = new List<int>();

            // GetConsumingEnumerable blocks while the queue is empty and ends only when adding is
            // marked complete, so this task keeps waiting for items.
            _appendTask = Task.Factory.StartNew(() =>
            {
                foreach (var a in _tempCollection.GetConsumingEnumerable())
                {
                    AppendMessage(a);
                }
            });
            // Measurement must wait until the panel is in the visual tree, since ActualHeight is
            // zero before layout.
            _messagePanel.Loaded += MessagePanel_Loaded;
        }
        #endregion
        
        #region Finish Loaded Init
        private void MessagePanel_Loaded(object sender, RoutedEventArgs e)
        {
            _messagePanel.Loaded -= MessagePanel_Loaded;
            // The default ExampleInfo gives a sample card with placeholder text, and its height is
            // used for every row.
            var tempMessage = MessageFactory.CreateMessage(new ExampleInfo());
            tempMessage.Loaded += Message_Loaded;
            _messagePanel.Children.Add(tempMessage);
        }

        private void Message_Loaded(object sender, RoutedEventArgs e)
        {
            var message = sender as MessageBase;
            message.Loaded -= Message_Loaded;
            // Rounded to a whole number; Convert.ToInt16 rounds halves to even, e.g. 92.5 gives
            // 92.
            _msgHeight = Convert.ToInt16(message.ActualHeight);
            // Removes the sample card before any real message is appended.
            Clear();

            // The event args are null, so subscribers must not read them.
            Loaded(this,null);
        }
        #endregion
        #region Method
        private void ChangeMessageCount()
        {
            var allMsgHeight = SystemParameters.PrimaryScreenHeight;
            // Rows needed to cover the screen, rounded up: a 1080-high screen with 130-high rows
            // gives ceil(8.31) = 9. A height of 0 yields infinity and the conversion throws
            // OverflowException, which is why Preset must follow Loaded.
            _msgCount = Convert.ToInt16(Math.Ceiling(allMsgHeight / _msgHeight));
        }

        //開啟元件
        public void Preset()
        {
            _waitPanel.Visibility = Visibility.Visible;
            ChangeMessageCount();
            ApplyLastMessage();
        }


        //面板清除，根於初始化
        private void Clear()
        {
            _messagePanel.Children.Clear();
        }

        //發送要求
        private int ApplyLastMessage()
        {
            // Requests _msgCount items; lostMsgIndex is still -1 here and is passed as the end
            // sequence number. The return value is always 0.
            _notifyCenterWrapper.GetLastData(seqnoStart: 1, seqnoEnd: lostMsgIndex, count: _msgCount);
            return 0;
        }

        private void _notifyCenterWrapper_GetDataEvent(int nToken, List<NotifyCenterCSharpWrapper.NotifyCenterCSharpData> listData)
        {
            listData.ForEach(notifyData =>
            {
                // Each card gets two entries: a sequence label built from nIndex, and the third
                // content entry of the incoming record, so the record needs at least three
                // entries.
                ExampleInfo info = new ExampleInfo { listContent = new List<string> { $" 序號 {notifyData.nIndex}",notifyData.listContent[2] } };
                    // The same object is shared by the display queue and both lists.
                    _tempCollection.Add(info);
                    _lastDataList.Add(info);
                    _forWardDataList.Add(info);
            });
            // Hides the wait panel after the batch is queued, even when the batch was empty.
            _waitPanel.Visibility = Visibility.Collapsed;
        }

        private void AppendMessage(ExampleInfo msgdata)
        {
            if (msgdata == null) return;
            
            // Invoke blocks the background task until the UI thread has created and added the
            // card, so cards appear in queue order.
            _messagePanel.Dispatcher.Invoke(new Action(() =>
            {
             
                var message = MessageFactory.CreateMessage(msgdata);
                _messagePanel.Children.Add(message);
            }));
            
        }
        public ExampleInfo GetLastMessage()
        {
            // Returns null when empty; otherwise removes and returns the oldest remaining item, in
            // arrival order.
            if (_lastDataList.Count == 0) return null;
            var temp = _lastDataList.First();
            _lastDataList.Remove(temp);
            return temp;
        }

        public ExampleInfo GetForWardMessage()
        {
            if (_forWardDataList.Count == 0) return null;
            // Takes from the other end, the newest remaining item; Remove finds it by reference,
            // and each item is a distinct object, so exactly that last entry is removed.
            var temp = _forWardDataList.Last();
            _forWardDataList.Remove(temp);
            return temp;
        }
        #endregion
    }
}
