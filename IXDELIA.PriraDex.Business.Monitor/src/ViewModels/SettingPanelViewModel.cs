/*
 * Sets up the monitor setting panel's view model. The view hands it the group description lists of
 * its two tables and a handler for servo connection. OnLoaded adds grouping by axis when the
 * connected drive has more than one motor. The handler is kept so that Dispose can unsubscribe it
 * from the shared event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using IXDELIA.PriraDex.Business.Monitor.Converters;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Monitor.ViewModels;

/// <summary>
/// The setting panel lists MonitorModel.Items, where the user turns monitoring of each item on or
/// off; the monitor panel's view model saves and restores those choices. With several axes the
/// lists are grouped by axis.
/// </summary>
public class SettingPanelViewModel : IViewModel
{
    private ObservableCollection<GroupDescription> _dataItemsGroupDescriptions;
    private ObservableCollection<GroupDescription> _ioItemsGroupDescriptions;
    private EventHandler _servoConnectedEventHandler;

    public void SetServoConnectedEventHandler(EventHandler handler)
    {
        _servoConnectedEventHandler = handler;
        // Removing before adding means that setting the same handler again still leaves one
        // subscription.
        Events.ServoConnectedEvent -= _servoConnectedEventHandler;
        Events.ServoConnectedEvent += _servoConnectedEventHandler;
    }

    public void SetDataItemsGroupDescriptions(ObservableCollection<GroupDescription> groupDescriptions)
    {
        _dataItemsGroupDescriptions = groupDescriptions;
    }

    public void SetIoItemsGroupDescriptions(ObservableCollection<GroupDescription> groupDescriptions)
    {
        _ioItemsGroupDescriptions = groupDescriptions;
    }

    public void OnLoaded(Motor motor = null)
    {
        // With two or more motors, both tables group their rows by AxisNumber, which
        // GroupConverter shows as "#1", "#2" and so on. Each call adds one more description to
        // each list, and a list not yet set is skipped.
        if (Instances.CurrentDevice.Motors.Count > 1)
        {
            _dataItemsGroupDescriptions?.Add(new PropertyGroupDescription
            {
                Converter = new GroupConverter(), PropertyName = nameof(MonitorParameter.AxisNumber)
            });
            _ioItemsGroupDescriptions?.Add(new PropertyGroupDescription
            {
                Converter = new GroupConverter(), PropertyName = nameof(MonitorParameter.AxisNumber)
            });
        }
    }

    public void Dispose()
    {
        // Unhooks the handler stored by SetServoConnectedEventHandler.
        Events.ServoConnectedEvent -= _servoConnectedEventHandler;
    }
}
