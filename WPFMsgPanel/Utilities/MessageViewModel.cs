/*
 * View model behind each message card, exposing the info, the logo brushes and the logo thickness.
 * Setters raise PropertyChanged only on a real change, so bound logo fills, outlines and labels
 * repaint when a brush is replaced.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace WPFMsgPanel.Utilities
{
    public class MessageViewModel:INotifyPropertyChanged
    {
        #region Attribution
        private SolidColorBrush _logoBrush;
        private SolidColorBrush _logoForeground;
        private double _logoThickness;
        public ExampleInfo Info { get; set; }
        public SolidColorBrush LogoBrush
        {
            get => _logoBrush;
            set
            {
                // Brushes compare by reference, so assigning a different brush object of the same
                // color still raises the event.
                if (_logoBrush != value)
                {
                    _logoBrush = value;
                    NotifyPropertyChanged("LogoBrush");
                }
            }
        }
        public SolidColorBrush LogoForeground
        {
            get => _logoForeground;
            set
            {
                if (_logoForeground != value)
                {
                    _logoForeground = value;
                    NotifyPropertyChanged("LogoForeground");
                }
            }
        }

        public double LogoThickness
        {
            get => _logoThickness;
            set
            {
                // Exact double comparison; LogoThickness starts at 0, and this class never gives
                // it another value.
                if (_logoThickness != value)
                {
                    _logoThickness = value;
                    NotifyPropertyChanged("LogoThickness");
                }
            }
        }
        #endregion

        #region ViewModel Method
        public MessageViewModel()
        {
            // Fields are set directly, so no change event fires during construction; Info stays
            // null until a form assigns it.
            _logoBrush = Brushes.Transparent;
            _logoForeground = Brushes.Transparent;
        }
        #endregion

        #region Interface
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            // Skipped when nothing has subscribed, for example before any binding attaches.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
