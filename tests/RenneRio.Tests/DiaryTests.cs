/*
 * Exercises the shopping diary: marking weeks as having no purchases, recording a shop, day and
 * person, adding barcode and no-barcode product lines, and confirming the basket. Each test then
 * checks the backend's baskets and week state. NoPurchases writes week answers straight into the
 * backend's state, so earlier weeks count as answered before a test opens a later one.
 * NewRecordInRunningWeek builds on it to open a record. The constructor starts and signs in, so
 * tests that change state first call Start again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRia.Models;
using BrivoRia.Shared.Models;
using Xunit;

namespace RenneRio.Tests
{
	public class DiaryTests : AppTest
	{
		public DiaryTests()
		{
			Start();
			SignIn();
		}

		/// <summary>The household answered "no purchases" for these weeks.</summary>
		void NoPurchases(params int[] weeks)
		{
			// Each id is mapped through Week to the week definition it stores. This happens under
			// the lock of the state object the in-process server holds.
			lock (Backend.State)
				foreach (var id in weeks)
					Backend.State.FamilyWeekAnswers.Add(new FamilyWeekAnswer { FamilyCode = "100001", Week = Backend.State.Week(id).Week });
		}

		/// <summary>Opens the running week's new record with the first shop, its first day and the first person.</summary>
		void NewRecordInRunningWeek()
		{
			// Weeks 701 and 702 are marked first, so ListView 2 is the week the record is opened
			// in.
			NoPurchases(701, 702);
			Do("pick list 6", "pick ListView 2", "tap New shopping", "tap Choose store", "pick ShopList 0", "pick DayPicker 0",
				"pick PeoplePicker 0", "tap Continue");
		}

		[Fact]
		public void NoPurchasesForAnEndedWeek()
		{
			Assert.Contains("[ListView] #0: ok.png", Do("pick list 6", "pick ListView 0", "tap NotConsumedButton", "show"));
			Assert.Equal((true, false, 0), Backend.State.FamilyWeekState("100001", 701));
		}

		[Fact]
		public void NewRecordIsSentAndShownReadOnly()
		{
			lock (Backend.State)
				Backend.State.ByFamily("100001").Person("10000103").LastName = "Yılmaz-Kaya";
			// Start rebuilds the phone after the state change and keeps the saved data folder.
			Start();
			NoPurchases(701);
			Do("pick list 6", "pick ListView 1", "tap ConsumedButton", "tap New shopping", "tap Choose store", "type ShopSearch ot",
				"pick ShopList 0", "type Entry#1 Corner shop", "pick PeoplePicker 2", "pick DayPicker 1", "tap Continue",
				"tap Scan barcode", "scan 8690000000017", "tap Type barcode", "type BarcodeEntry 8690000000024", "tap OkButton",
				"tap Type barcode", "type BarcodeEntry 1234567890128", "tap OkButton", "answer", "type productName Bread",
				"type CountText 2", "type PriceText 3,25", "type WeightText 1.5", "pick PromotionPicker 1", "tap Save",
				"tap Product without barcode", "tap BarcodeInput", "tap btnNoBarcode", "answer", "type productName Apples",
				"type CountText 1", "type PriceText 4,5", "type WeightText 2", "pick PromotionPicker 0", "tap Save", "tap Add to basket");
			Assert.Contains("ALERT Warning: Please complete every product line", Do("tap Finish shopping"));

			Do("answer", "pick BillListView 0", "type CountText 2", "type PriceText 1,75", "pick PromotionPicker 1", "tap Save", "tap Delete #1");
			var summary = Do("tap Finish shopping", "show");
			Assert.Contains("Other (Corner shop)", summary);
			// Worked total: 2 x 1.75 + 2 x 3.25 + 1 x 4.5 = 3.50 + 6.50 + 4.50 = 14.50. Prices
			// typed with a decimal comma are read as decimals.
			Assert.Contains("14.50 TL", summary);
			Assert.Contains(" - Other", Do("tap Confirm basket", "show"));
			// The weights typed as 1.5 and 2 are stored as 1500 and 2000, and whole milk had none
			// typed. PromotionPicker index 1 gives No and index 0 gives Yes. Every line carries
			// the person picked at the start.
			Assert.Equal(new[] { "Whole milk 1 l 2 1.75 0 No", "Bread 2 3.25 1500 No", "Apples 1 4.5 2000 Yes" },
				Backend.State.Baskets.Single().Bills.Select(b => FormattableString.Invariant($"{b.ProductName} {b.Count} {b.Price} {b.Weight} {b.Promotion}")));
			Assert.All(Backend.State.Baskets.Single().Bills, b => Assert.Equal("10000103", b.PersonCode));
			// The basket lands in week 702, the week after the one marked by NoPurchases(701).
			Assert.Equal((true, true, 1), Backend.State.FamilyWeekState("100001", 702));

			var view = Do("pick ListView 0", "show");
			Assert.Contains("[BillListView] #2: Apples | 1 | 4.5", view);
			// Once the basket is confirmed it reopens without AddButton, so no lines can be added.
			Assert.DoesNotContain("AddButton", view);
		}

		[Fact]
		public void UnfinishedRecordIsContinuedAndSent()
		{
			NewRecordInRunningWeek();
			Do("tap Scan barcode", "scan 8690000000031", "tap Add to basket", "pick BillListView 0", "type CountText 1", "type PriceText 2,40",
				"pick PromotionPicker 0", "tap Save");
			// The phone is rebuilt on the same data folder, so the unfinished record has to come
			// from what the app saved there.
			Start();
			Assert.Contains("You have an unfinished basket.", Do("pick list 6", "pick ListView 1"));

			Assert.Contains("[GotoBarcodePageButton] Button: New shopping",
				Do("answer", "pick ListView 2", "tap Continue shopping", "tap Finish shopping", "tap Confirm basket", "show"));
			Assert.Equal("Olive oil 1 l", Backend.State.Baskets.Single().Bills.Single().ProductName);
			Assert.Matches(@"#2: ok\.png \| .* \| 1\n", Do("back", "back", "pick list 6", "show"));
		}

		[Fact]
		public void RecordNeedsShopDayAndPersonAndNoFutureDay()
		{
			NoPurchases(701, 702);
			Do("pick list 6", "pick ListView 2", "tap New shopping");
			Assert.Contains("Please choose a store.", Do("tap Continue"));
			Assert.Contains("Please choose the shopping day.", Do("answer", "tap Choose store", "pick ShopList 0", "tap Continue"));
			// The seventh day offered is refused with the week message, while the first day is
			// accepted in the next step.
			Assert.Contains("No entry is possible for this week.", Do("answer", "pick DayPicker 6"));
			Assert.Contains("Please choose a household member.", Do("answer", "pick DayPicker 0", "tap Continue"));
		}

		[Fact]
		public void LineChecksThenGramsAsTyped()
		{
			// A household that works offline: a barcode that the catalogue lacks comes back empty.
			lock (Backend.State) Backend.State.ByFamily("100001").WorksOffline = true;
			// Start again so the app reloads the household with its offline flag set.
			Start();
			NewRecordInRunningWeek();
			Do("tap Product without barcode");
			Assert.Contains("Please enter or scan a barcode.", Do("tap Save"));
			Assert.Contains("Please enter the product name.", Do("answer", "tap BarcodeInput", "tap btnNoBarcode", "answer", "tap Save"));
			Assert.Contains("Please enter the quantity.", Do("answer", "type productName Rice", "tap Save"));
			// One check fails per Save, in a fixed order: barcode, name, count, price, weight,
			// promotion. The bounds tested are count 100 accepted and 101 refused, and price 500
			// accepted and 500,01 refused.
			Assert.Contains("above the allowed limit", Do("answer", "type CountText 101", "tap Save"));
			Assert.Contains("Please enter the price.", Do("answer", "type CountText 100", "tap Save"));
			Assert.Contains("greater than 500", Do("answer", "type PriceText 500,01", "tap Save"));
			Assert.Contains("weight in grams", Do("answer", "type PriceText 500", "tap Save"));
			Assert.Contains("weight in grams", Do("answer", "tap BarcodeInput", "tap Scan with camera", "scan 8690000000017",
				"tap BarcodeInput", "tap Scan with camera", "scan 1234567890128", "type CountText 100", "type PriceText 500", "tap Save"));
			Assert.Contains("Please check the weight.", Do("answer", "type WeightText 1.2.3", "tap Save"));
			Assert.Contains("on promotion", Do("answer", "type WeightText 25", "tap Save"));

			Do("answer", "pick PromotionPicker 1", "tap Save");
			// An unknown typed barcode opens NewBillPage for a new line. Going back leaves only
			// the line already saved.
			Assert.Contains("PAGE NewBillPage", Do("tap Type barcode", "type BarcodeEntry 8690000099999", "tap OkButton", "answer", "show"));
			Do("back", "tap Add to basket", "tap Finish shopping", "tap Confirm basket");
			// 25 is stored as typed, unlike 1.5 and 2 in NewRecordIsSentAndShownReadOnly.
			Assert.Equal(25, Backend.State.Baskets.Single().Bills.Single().Weight);
		}

		[Fact]
		public void BasketWithoutLinesOpensReadOnly()
		{
			// Adds a basket for week 701 with one photo and a null or empty bill list, then opens
			// it.
			lock (Backend.State)
				Backend.State.Baskets.Add(new Basket { FamilyCode = "100001", WeekDef = Backend.State.Week(701).Week, Photos = new List<File> { new File() } });

			var view = Do("pick list 6", "pick ListView 0", "pick ListView 0", "show");
			Assert.Contains("PAGE SummaryBillListPage", view);
			Assert.DoesNotContain("CRASH", view);
		}
	}
}
