/*
 * Checks two rules of ChangeTrackingCollection. Replacing an item while tracking marks the old
 * item Deleted and the new one Created, and moves change notifications to the new item. An item
 * added twice stays twice, in both the list and the changes, after another item is removed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Renlenor.Interfaces.ChangeTracker;
using Renlenor.Interfaces.Client;
using Xunit;

namespace Configurator.Tests
{
  /// <summary>
  /// Коллекция с отслеживанием изменений: внешний список и список отслеживания идут вместе
  /// </summary>
  public class ChangeTrackingTests
  {
    private class Item : ITrackable, INotifyPropertyChanged
    {
      public bool Tracking { get; set; }
      public ETrackingInfo TrackingState { get; set; }
      public void DropChangesRecursive() { }
      public event PropertyChangedEventHandler PropertyChanged;
      public void Touch() { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value")); }
    }

    [Fact]
    public void ReplacingAnItemTracksTheNewOneAndRecordsTheOldOneDeleted()
    {
      var a = new Item();
      var b = new Item();
      // Tracking starts only after loading, so a counts as an existing item rather than a created
      // one.
      var c = new ChangeTrackingCollection<Item>(false) { a }; // загружен без отслеживания
      c.Tracking = true;
      var changed = new List<Item>();
      c.ItemChanged += (s, e) => changed.Add(e.Item);
      c.CollectionItemPropertyChanged += (s, e) => changed.Add(e.CollectionItem);

      c[0] = b;
      a.Touch();
      b.Touch();

      // Both reports name b, and a.Touch adds none, so the replaced item is no longer listened to.
      Assert.Equal(new[] { b, b }, changed);
      Assert.Equal(new[] { ETrackingInfo.Deleted, ETrackingInfo.Created }, new[] { a.TrackingState, b.TrackingState });
      Assert.Equal(new[] { b, a }, c.GetChanges());
    }

    [Fact]
    public void AnItemAddedTwiceIsTrackedTwice()
    {
      var a = new Item();
      var b = new Item();
      var c = new ChangeTrackingCollection<Item> { a, a, b };

      c.RemoveAt(2);

      Assert.Equal(new[] { a, a }, c);
      Assert.Equal(new[] { a, a }, c.GetChanges());
    }
  }
}
