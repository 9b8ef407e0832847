/*
 * Holds one fob category read during import, keyed by the identifier passed to the DBObject base
 * and exposed again as CategoryID. Whether the category is deleted is worked out from
 * DateWhenDeleted rather than stored separately.
 */
using System;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO;

namespace PeldaZo.AutoTraq.Import.DBO 
{
	[System.Diagnostics.DebuggerDisplay("{CategoryID}; - {CategoryName};")]
	public class LegacyFobCategoryInformation : DBObject, IFobCategory
	{
		#region Implementation
		private FobCategoryFactory _factory;
		private string _description = string.Empty;
		#endregion
		#region Initialization
		public LegacyFobCategoryInformation(IComparable categoryId, string categoryName, string description, DateTimeOffset dateWhenDeleted, bool isUserAdded, SimpleTimingInfo timingInfo)
			: base(categoryId)
		{
			CategoryName = categoryName;
			Description = description;
			DateWhenDeleted = dateWhenDeleted;
			UserAdded = isUserAdded;
			TimingInfo = timingInfo;
		}
		#endregion

		#region Properties
		public IComparable CategoryID { get { return UniqueId; } }
		public string CategoryName { get; set; }
		/// <summary>
		/// Null is stored as an empty string, so Description never returns null.
		/// </summary>
		public string Description 
		{
			get { return _description; }
			set
			{
				var newDescription = value ?? string.Empty;
				if (_description != newDescription)
				{
					_description = newDescription;
				}
			}
		}
		/// <summary>
		/// DateTimeOffset.MinValue, which is also the default value, marks a category that was
		/// never deleted; any other date makes Deleted true.
		/// </summary>
		public bool Deleted { get { return DateWhenDeleted != DateTimeOffset.MinValue; } }
		public bool UserAdded { get; set; }
		public DateTimeOffset DateWhenDeleted { get; set; }
		public SimpleTimingInfo TimingInfo { get; set; }
		#endregion
		#region Methods
		public FobCategoryFactory GetFactory()
		{
			return _factory;
		}
		/// <summary>
		/// Formats the name followed by the identifier, e.g. a category named Soda with ID 7 prints
		/// as "Soda (7)".
		/// </summary>
		public override string ToString()
		{
			return CategoryName + " (" + CategoryID + ")";
		}
		#endregion
	}
}
