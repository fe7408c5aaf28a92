/*
 * Defines the serializable notice record: its culture, day-based display period, key, target,
 * version range, title, content and preferred window size. A caller typically cleans an instance
 * with Normalize and then checks it with Validate, whose per-field checks throw on the first
 * invalid value. IsInTargetVersionRange matches a client version against the stored range text.
 * GetActualUrlContent and GetActualHtmlContent fill in the target, device id and key for one
 * viewer. A new member must be added to ResetToDefaults, Import and Equals together, or copies and
 * comparisons will silently ignore it.
 */
#pragma warning disable 1591

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
	using System;
	using System.Linq;
	using Weldefen.CoolendarCommonApi.DataContracts;
	using Weldefen.CoolendarNoticeApi.DataContracts.Data;
	using System.Runtime.Serialization;
	using System.Globalization;

	[DataContract()]
	public class Notice : DataContractBase, IEquatable<Notice>
	{
		public Notice() : base() { }
		public Notice(bool createDefault) : base(createDefault) { }
		/// <summary>
		/// Copies through Import, so a null source throws ArgumentNullException here.
		/// </summary>
		public Notice(Notice objectToImport) { this.Import(objectToImport); }

		public const short DefaultPreferredWidth = 400;
		public const short DefaultPreferredHeight = 300;

		public override void ResetToDefaults()
		{
			base.ResetToDefaults();

			this.CultureCode = null;
			// The default period is today's local midnight, carrying the local offset, through the
			// next midnight: one day.
			this.StartDate = (DateTimeOffset)DateTime.Today.Date;
			this.EndDate = this.StartDate.AddDays(1.0);
			this.Key = -1;
			this.Target = NoticeTarget.WindowClient;
			this.TargetVersionRange = null;
			this.Title = "Untitled";
			this.ContentType = NoticeContentType.Text;
			this.Content = "Empty";
			this.PreferredWidth = DefaultPreferredWidth;
			this.PreferredHeight = DefaultPreferredHeight;
			this.IsUrgent = false;
			this.IsInUse = false;
			this.CreateDate = DateTimeOffset.Now;
		}

		[DataMember()]
		public String CultureCode
		{
			get { return this.cultureCode; }
			set { this.SetProperty(ref this.cultureCode, value); }
		}
		private String cultureCode;

		[DataMember()]
		public DateTimeOffset StartDate
		{
			get { return this.startDate; }
			set { this.SetProperty(ref this.startDate, value); }
		}
		private DateTimeOffset startDate;
		/// <summary>
		/// Takes the stored clock time as is, without converting. A start of 00:00 at +09:00 reads
		/// 00:00 here, unlike LocalCreateDate, which converts to this machine's zone.
		/// </summary>
		public DateTime LocalStartDate { get { return this.StartDate.DateTime; } }

		[DataMember()]
		public DateTimeOffset EndDate
		{
			get { return this.endDate; }
			set { this.SetProperty(ref this.endDate, value); }
		}
		private DateTimeOffset endDate;
		public DateTime LocalEndDate { get { return this.EndDate.DateTime; } }

		[DataMember()]
		public int Key
		{
			get { return this.key; }
			set { this.SetProperty(ref this.key, value); }
		}
		private int key;

		[DataMember()]
		public NoticeTarget Target
		{
			get { return this.target; }
			set { this.SetProperty(ref this.target, value); }
		}
		private NoticeTarget target;

		[DataMember()]
		public String TargetVersionRange
		{
			get { return this.targetVersionRange; }
			set { this.SetProperty(ref this.targetVersionRange, value); }
		}
		private String targetVersionRange;

		[DataMember()]
		public String Title
		{
			get { return this.title; }
			set { this.SetProperty(ref this.title, value); }
		}
		private String title;

		[DataMember()]
		public NoticeContentType ContentType
		{
			get { return this.contentType; }
			set { this.SetProperty(ref this.contentType, value); }
		}
		private NoticeContentType contentType;

		[DataMember()]
		public String Content
		{
			get { return this.content; }
			set { this.SetProperty(ref this.content, value); }
		}
		private String content;

		[DataMember()]
		public Int16 PreferredWidth
		{
			get { return this.preferredWidth; }
			set { this.SetProperty(ref this.preferredWidth, value); }
		}
		private Int16 preferredWidth;

		[DataMember()]
		public Int16 PreferredHeight
		{
			get { return this.preferredHeight; }
			set { this.SetProperty(ref this.preferredHeight, value); }
		}
		private Int16 preferredHeight;

		[DataMember()]
		public Boolean IsUrgent
		{
			get { return this.isUrgent; }
			set { this.SetProperty(ref this.isUrgent, value); }
		}
		private Boolean isUrgent;

		[DataMember()]
		public Boolean IsInUse
		{
			get { return this.isInUse; }
			set { this.SetProperty(ref this.isInUse, value); }
		}
		private Boolean isInUse;

		[DataMember()]
		public DateTimeOffset CreateDate
		{
			get { return this.createDate; }
			set { this.SetProperty(ref this.createDate, value); }
		}
		private DateTimeOffset createDate;
		public DateTime LocalCreateDate { get { return this.CreateDate.LocalDateTime; } }

		/// <summary>
		/// Trims the code and turns blank input into null. A known culture comes back in
		/// CultureInfo's canonical spelling, so " en-us " becomes "en-US". Any name that
		/// CultureInfo rejects becomes null instead of throwing.
		/// </summary>
		internal static String NormalizeCultureCode(String cultureCode)
		{
			if (cultureCode != null) { cultureCode = cultureCode.Trim(); }

			if (String.IsNullOrWhiteSpace(cultureCode)) { cultureCode = null; }
			if (cultureCode != null)
			{
				try { cultureCode = (new CultureInfo(cultureCode)).Name; }
				catch { cultureCode = null; }
			}

			return cultureCode;
		}

		public override void Normalize()
		{
			base.Normalize();

			this.CultureCode = NormalizeCultureCode(this.CultureCode);
			// Drops the time of day but keeps the offset, so 10:30 at +02:00 becomes 00:00 at
			// +02:00. This is the form ValidatePeriod requires.
			this.StartDate = new DateTimeOffset(this.StartDate.Date, this.StartDate.Offset);
			this.EndDate = new DateTimeOffset(this.EndDate.Date, this.EndDate.Offset);

			// Blank strings become null, so "   " and "" are stored the same way as a missing
			// value.
			if (String.IsNullOrWhiteSpace(this.TargetVersionRange)) { this.TargetVersionRange = null; }
			else { this.TargetVersionRange = this.TargetVersionRange.Trim(); }

			if (String.IsNullOrWhiteSpace(this.Title)) { this.Title = null; }
			else { this.Title = this.Title.Trim(); }

			if (String.IsNullOrWhiteSpace(this.Content)) { this.Content = null; }
			else { this.Content = this.Content.Trim(); }
		}

		/// <summary>
		/// Copies every data member after the base members. The order matches the field
		/// declarations.
		/// </summary>
		public void Import(Notice objectToImport)
		{
			if (objectToImport == null) { throw (new ArgumentNullException("objectToImport")); }

			base.Import(objectToImport);

			this.CultureCode = objectToImport.CultureCode;
			this.StartDate = objectToImport.StartDate;
			this.EndDate = objectToImport.EndDate;
			this.Key = objectToImport.Key;
			this.Target = objectToImport.Target;
			this.TargetVersionRange = objectToImport.TargetVersionRange;
			this.Title = objectToImport.Title;
			this.ContentType = objectToImport.ContentType;
			this.Content = objectToImport.Content;
			this.PreferredWidth = objectToImport.PreferredWidth;
			this.PreferredHeight = objectToImport.PreferredHeight;
			this.IsUrgent = objectToImport.IsUrgent;
			this.IsInUse = objectToImport.IsInUse;
			this.CreateDate = objectToImport.CreateDate;
		}

		/// <summary>
		/// The hash uses only Key, so objects that compare equal always share a hash. Distinct
		/// notices with the same key collide.
		/// </summary>
		public override int GetHashCode() { return this.Key; }
		public override Boolean Equals(Object obj) { return this.Equals(obj as Notice); }
		/// <summary>
		/// DateTimeOffset equality compares instants, so 00:00 at +00:00 equals 09:00 at +09:00
		/// even though their offsets differ.
		/// </summary>
		public Boolean Equals(Notice other)
		{
			if (other == null) { return false; }

			return base.Equals(other) &&
				this.CultureCode == other.CultureCode &&
				this.StartDate == other.StartDate &&
				this.EndDate == other.EndDate &&
				this.Key == other.Key &&
				this.Target == other.Target &&
				this.TargetVersionRange == other.TargetVersionRange &&
				this.Title == other.Title &&
				this.ContentType == other.ContentType &&
				this.Content == other.Content &&
				this.PreferredWidth == other.PreferredWidth &&
				this.PreferredHeight == other.PreferredHeight &&
				this.IsUrgent == other.IsUrgent &&
				this.IsInUse == other.IsInUse &&
				this.CreateDate == other.CreateDate;
		}

		private static DataConstraint CultureCodeConstraint { get; set; }
		private static DataConstraint TargetVersionRangeConstraint { get; set; }
		private static DataConstraint TitleConstraint { get; set; }
		private static DataConstraint ContentConstraint { get; set; }
		/// <summary>
		/// Built once per process. Content gets no maximum length, and TargetVersionRange is not
		/// marked non-nullable, so ValidateTargetVersionRange explicitly allows null.
		/// </summary>
		static Notice()
		{
			CultureCodeConstraint = new DataConstraint();
			CultureCodeConstraint.Nullable = false;
			CultureCodeConstraint.MaximumLength = 20;
			TargetVersionRangeConstraint = new DataConstraint();
			TargetVersionRangeConstraint.MaximumLength = 1000;
			TitleConstraint = new DataConstraint();
			TitleConstraint.Nullable = false;
			TitleConstraint.MaximumLength = 100;
			ContentConstraint = new DataConstraint();
			ContentConstraint.Nullable = false;
		}

		/// <summary>
		/// After the constraint check, the CultureInfo is created only so that an unknown culture
		/// name throws. The instance itself is discarded.
		/// </summary>
		public static void ValidateCultureCode(String cultureCode)
		{
			CultureCodeConstraint.Validate(Properties.Resources.N_CultureCode, cultureCode);

			var culture = new CultureInfo(cultureCode);
		}
		public void ValidateCultureCode() { ValidateCultureCode(this.CultureCode); }

		public static void ValidatePeriod(DateTimeOffset startDate, DateTimeOffset endDate)
		{
			// The shared period check runs first. Then each bound must sit exactly at midnight in
			// its own offset: 00:00:00 passes, 00:00:01 throws.
			PeriodOffset.ValidatePeriod(startDate, endDate);

			if (startDate != new DateTimeOffset(startDate.Date, startDate.Offset)) { throw (new ArgumentException(String.Format(Properties.Resources.S_TheNameCanNotHaveTimeValue, Properties.Resources.N_NoticeStartDate))); }
			if (endDate != new DateTimeOffset(endDate.Date, endDate.Offset)) { throw (new ArgumentException(String.Format(Properties.Resources.S_TheNameCanNotHaveTimeValue, Properties.Resources.N_NoticeEndDate))); }
		}
		public void ValidatePeriod() { ValidatePeriod(this.StartDate, this.EndDate); }

		/// <summary>
		/// The range is a comma-separated list whose entries are either one version or "min-max".
		/// For example, "1.0,2.0-2.5" holds the single version 1.0 and the span 2.0 to 2.5.
		/// </summary>
		public static void ValidateTargetVersionRange(String targetVersionRange)
		{
			TargetVersionRangeConstraint.Validate(Properties.Resources.N_TargetVersionRange, targetVersionRange);
			if (targetVersionRange == null) { return; }

			foreach (var range in targetVersionRange.Split(','))
			{
				if (!range.Contains('-'))
				{
					// Version.Parse needs at least major.minor, so "1" throws, as does the empty
					// entry left by "1.0,,2.0".
					Version.Parse(range);
					continue;
				}

				var rangeValues = range.Split('-');
				// "1.0-2.0-3.0" splits into three parts and is rejected here.
				if (rangeValues.Length != 2) { throw (new ArgumentException(String.Format(Properties.Resources.S_TheDashedRangeIsNotValid, range))); }

				var min = Version.Parse(rangeValues[0]);
				var max = Version.Parse(rangeValues[1]);
				// "2.0-1.0" parses but is rejected because its bounds are reversed.
				if (max < min) { throw (new ArgumentException(String.Format(Properties.Resources.S_TheDashedRangeIsReverseOrder, range))); }
			}
		}
		public void ValidateTargetVersionRange() { ValidateTargetVersionRange(this.TargetVersionRange); }

		public static void ValidateTitle(String title) { TitleConstraint.Validate(Properties.Resources.N_NoticeTitle, title); }
		public void ValidateTitle() { ValidateTitle(this.Title); }

		/// <summary>
		/// Text and HTML accept anything the constraint allows. A URL must parse as an absolute
		/// URI, because new Uri throws on relative strings such as "page.html".
		/// </summary>
		public static void ValidateContent(NoticeContentType contentType, String content)
		{
			ContentConstraint.Validate(Properties.Resources.N_NoticeContent, content);

			switch (contentType)
			{
				case NoticeContentType.Text:
				case NoticeContentType.Html: break;
				case NoticeContentType.Url: { var url = new Uri(content); } break;
				// Guards against enum values added later that this switch does not yet handle.
				default: throw (new InvalidOperationException(String.Format("The {0} '{1}' is not known in ValidateContent.", typeof(NoticeContentType).Name, contentType)));
			}
		}
		public void ValidateContent() { ValidateContent(this.ContentType, this.Content); }

		public static void ValidatePreferredWidth(Int16 preferredWidth)
		{
			// Int16 caps the size at 32767, so only zero and negative values need rejecting.
			if (preferredWidth <= 0) { throw (new ArgumentException(Properties.Resources.S_ThePreferredWidthMustBeGreaterThanZero)); }
		}
		public void ValidatePreferredWidth() { ValidatePreferredWidth(this.PreferredWidth); }

		public static void ValidatePreferredHeight(Int16 preferredHeight)
		{
			if (preferredHeight <= 0) { throw (new ArgumentException(Properties.Resources.S_ThePreferredHeightMustBeGreaterThanZero)); }
		}
		public void ValidatePreferredHeight() { ValidatePreferredHeight(this.PreferredHeight); }

		/// <summary>
		/// The checks run in this order and stop at the first exception.
		/// </summary>
		public override void Validate()
		{
			base.Validate();

			this.ValidateCultureCode();
			this.ValidatePeriod();
			this.ValidateTargetVersionRange();
			this.ValidateTitle();
			this.ValidateContent();
			this.ValidatePreferredWidth();
			this.ValidatePreferredHeight();
		}

		/// <summary>
		/// A null range matches every version. Entries are read left to right, and the method
		/// returns at the first match, so malformed entries after a matching one are never checked.
		/// </summary>
		public static Boolean IsInTargetVersionRange(String targetVersionRange, Version version)
		{
			if (version == null) { throw (new ArgumentNullException("version")); }
			if (targetVersionRange == null) { return true; }

			foreach (var range in targetVersionRange.Split(','))
			{
				if (!range.Contains('-'))
				{
					var target = Version.Parse(range);
					// Version equality compares every component, so the entry "1.0" does not match
					// version 1.0.0, whose Build value is 0 rather than undefined.
					if (target == version) { return true; }
					continue;
				}

				var rangeValues = range.Split('-');
				if (rangeValues.Length != 2) { throw (new ArgumentException(String.Format(Properties.Resources.S_TheDashedRangeIsNotValid, range))); }

				var min = Version.Parse(rangeValues[0]);
				var max = Version.Parse(rangeValues[1]);
				if (max < min) { throw (new ArgumentException(String.Format(Properties.Resources.S_TheDashedRangeIsReverseOrder, range))); }

				// Both bounds are inclusive. With "1.0-2.0", version 2.0 matches, but 2.0.1 is
				// greater than max and falls through to false.
				if (version < min) { continue; }
				if (version > max) { continue; }
				return true;
			}

			return false;
		}

		/// <summary>
		/// A null device id is sent as the literal text "null".
		/// </summary>
		private static String ToActualDeviceId(String deviceId) { return (deviceId ?? "null"); }
		public static Uri GetActualUrlContent(Uri url, NoticeTarget target, String deviceId, Int32 noticeKey)
		{
			if (url == null) { throw (new ArgumentNullException("url")); }

			// Only the device id needs escaping: the target is an enum name and the key is an
			// integer. A result looks like "noticetarget=WindowClient&deviceid=abc&noticekey=5".
			var postfix = "noticetarget=" + target.ToString() + "&deviceid=" + Uri.EscapeDataString(ToActualDeviceId(deviceId)) + "&noticekey=" + noticeKey;
			var builder = new UriBuilder(url);

			// UriBuilder.Query returns the leading "?", and assigning Query adds one. Substring(1)
			// drops the existing "?" to avoid "??", so "?a=1" becomes "a=1&noticetarget=…".
			if (String.IsNullOrWhiteSpace(builder.Query) || builder.Query == "?") { builder.Query = postfix; }
			else { builder.Query = builder.Query.Substring(1) + "&" + postfix; }

			return builder.Uri;
		}

		/// <summary>
		/// Each triple-underscore placeholder is replaced at every occurrence. The device id is
		/// HTML-encoded because it comes from the caller.
		/// </summary>
		public static String GetActualHtmlContent(String html, NoticeTarget target, String deviceId, Int32 noticeKey)
		{
			if (html == null) { throw (new ArgumentNullException("html")); }
			return (html)
				.Replace("___NoticeTarget___", target.ToString())
				.Replace("___DeviceId___", System.Net.WebUtility.HtmlEncode(ToActualDeviceId(deviceId)))
				.Replace("___NoticeKey___", noticeKey.ToString());
		}
	}
}

#pragma warning restore 1591
