using System.ComponentModel;

namespace eFaturaWPF
{
    /// <summary>
    /// Base das classes ligadas à janela: avisa a janela de cada propriedade alterada.
    /// </summary>
    public class NotificationProcess : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
