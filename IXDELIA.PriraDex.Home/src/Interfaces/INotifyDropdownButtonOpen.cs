namespace IXDELIA.PriraDex.Home.Interfaces
{
    /// <summary>
    /// A view model told by its view each time a drop-down button opens its list.
    /// </summary>
    public interface INotifyDropdownButtonOpen
    {
        void WhenDropDownButtonOpen();
    }
}
