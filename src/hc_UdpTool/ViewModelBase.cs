namespace hc_UdpTool
{
    /// <summary>
    /// The KNX classes and the group-address tree raise their changes through these two names;
    /// both hand on to Network.ViewModelBase, which holds the one PropertyChanged event.
    /// </summary>
    public abstract class ViewModelBase : Network.ViewModelBase
    {
        protected void RaisePropertyChanged(string propertyName)
        {
            OnChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnChanged(propertyName);
        }
    }
}
