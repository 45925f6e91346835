using QuanoLix;

namespace PrideRen.NextGen.PresentationModelFactories
{
	/// <summary>
	/// Factory for creating AlfaButton instances.
	/// </summary>
	public class NewMenu : IButton
	{
		/// <summary>
		/// A counter to ensure unique IDs for buttons created by this factory.
		/// </summary>
		public int Counter { get; set; }

		/// <summary>
		/// Creates an AlfaButton
		/// for creating new items.
		/// </summary>
		/// <returns></returns>
		public AlfaButton GetAlfaButton()
		{
			return new AlfaButton()
				   {
					   Id = AlfaButtonFactory.CreateBtnId("New", Counter),
					   Name = "New",
					   Operation = ButtonOperation.Create,
					   EditAfterCreate = true,
					   Transaction = true,
				   };
		}
	}

	/// <summary>
	/// Factory class for creating search menu buttons.
	/// </summary>
	public class SearchMenu : IButton
	{
		/// <summary>
		/// A counter for generating unique IDs for buttons created by the factory.
		/// </summary>
		public int Counter { get; set; }

		/// <summary>
		/// Creates an AlfaButton
		/// for searching and filtering data according to specific criteria.
		/// </summary>
		/// <returns></returns>
		public AlfaButton GetAlfaButton()
		{
			return new AlfaButton
				   {
					   Id = AlfaButtonFactory.CreateBtnId("SearchMore", Counter),
					   Name = "SearchMore",
					   Caption = AlfaCore.Tr.Translate("View More"),
					   Operation = ButtonOperation.OpenView,
					   NavigateView = "SRCH_MastheadSearch",
				   };
		}
	}

	/// <summary>
	/// Factory class for creating search menu items.
	/// </summary>
	public class SearchMenuItem : IButton
	{
		/// <summary>
		/// A counter for generating unique IDs for each button created by the factory.
		/// </summary>
		public int Counter { get; set; }

		/// <summary>
		/// Creates a new AlfaButton
		/// for a search menu item with a unique ID and default properties.
		/// </summary>
		/// <returns></returns>
		public AlfaButton GetAlfaButton()
		{
			return new AlfaButton()
				   {
					   Id = AlfaButtonFactory.CreateBtnId("SearchItem", Counter),
					   Name = "SearchItem"
				   };
		}
	}

	/// <summary>
	/// Factory class for creating user menu items
	/// </summary>
	public class UserMenu : IButton
	{
		/// <summary>
		/// A counter used to ensure unique IDs for each button created by the factory.
		/// </summary>
		public int Counter { get; set; }

		/// <summary>
		/// Creates a new user menu button
		/// with associated child buttons for user settings and content items.
		/// </summary>
		/// <returns></returns>
		public AlfaButton GetAlfaButton()
		{
			// Uses one counter value per button, then advances it for each child. With Counter at
			// 0 the ids are User_0, UserSettings_1 and MyContentItems_2, and Counter is left at 2.
			var btn = new AlfaButton()
					  {
						  Id = AlfaButtonFactory.CreateBtnId("User", Counter),
						  Name = "User"
					  };
			Counter++;

			var child = btn.CreateChildButton();
			child.Id = AlfaButtonFactory.CreateBtnId("UserSettings", Counter);
			child.Name = "UserSettings";

			Counter++;

			var child2 = btn.CreateChildButton();
			child2.Id = AlfaButtonFactory.CreateBtnId("MyContentItems", Counter);
			child2.Name = "MyContentItems";

			return btn;
		}
	}

	/// <summary>
	/// A factory class for creating AlfaButton instances for specific button types and commands.
	/// </summary>
	public static class AlfaButtonFactory
	{
		/// <summary>
		/// Creates a new instance of the specified type of AlfaButton.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static T Create<T>() where T : IButton, new()
		{
			return new T();
		}

		/// <summary>
		/// Creates a unique button ID by combining a command with a counter.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="counter"></param>
		/// <returns></returns>
		public static string CreateBtnId(string command, int counter)
		{
			// The increment only changes the local copy of counter, so the caller's counter is
			// never advanced. Invariant culture keeps the number's format independent of the
			// current culture.
			return $"{command}_{counter++}".ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
