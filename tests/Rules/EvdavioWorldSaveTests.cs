// EvdavioWorldSave: visited places, outfit clones.
using System.Collections.Generic;
using StandIn;
using Lantevan;
using Xunit;
using static World;

public class EvdavioWorldSaveTests {
	[Fact]
	public void VisitsCountDistinctPlaces() {
		var s = new EvdavioWorldSave();
		s.AddVisitedLocation("desert");
		s.AddVisitedLocation("snow");
		s.AddVisitedLocation("desert");
		// The repeated desert is not counted again, so three visits give 2.
		Assert.Equal(2, s.visitedLocationsCount);
	}

	[Fact]
	public void TheOutfitHoldsClonesKeepsThoseMatchedByNameAndDestroysTheRest() {
		Make();
		WearableItemData Item(string name) {
			var i = WearableItemData.Create(null, "body");
			i.name = name;
			return i;
		}
		var s = new EvdavioWorldSave();
		var hat = Item("hat");
		s.evdavioOutfit = new List<WearableItemData> { hat, Item("boot") };
		var saved = s.evdavioOutfit.ToArray();
		// The outfit stores clones, so the item passed in is not among them.
		Assert.DoesNotContain(hat, saved);
		s.evdavioOutfit = new List<WearableItemData> { Item(saved[0].name), Item("scarf") };
		// An incoming item whose name matches a stored clone keeps that same clone.
		Assert.Same(saved[0], s.evdavioOutfit[0]);
		Assert.Equal(2, s.evdavioOutfit.Count);
		Engine.Frame();
		// Destroy takes effect at the end of the frame, hence the Frame call before the check. A
		// destroyed object compares equal to null through Unity's ==.
		Assert.True(saved[1] == null);   // the boot left out is destroyed
	}
}
