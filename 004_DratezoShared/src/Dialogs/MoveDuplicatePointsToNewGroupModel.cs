/*
 * View model for the dialog that checks a new group name and a start id through IDataErrorInfo.
 * WPF bindings ask the indexer about one property at a time, while Error joins both checks into
 * one multi-line text, and IsValid is true only when that text is null. Each change made through
 * SetField raises PropertyChanged for the changed property and also for IsValid, so a binding on
 * IsValid is evaluated again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dratezo.Shared.Dialogs
{
	public class MoveDuplicatePointsToNewGroupModel : INotifyPropertyChanged, IDataErrorInfo
	{
		public int PointCount { get; set; }

		private string _startId = "0";
		public string StartId
		{
			get => _startId;
			set => this.SetField(ref _startId, value);
		}

		public IEnumerable<string> ExistingGroupNames { get; set; } = new string[0];

		private string _newGroupName;
		public string NewGroupName
		{
			get => _newGroupName;
			set => this.SetField(ref _newGroupName, value);
		}

		public bool IsValid => Error == null;

		public string this[string columnName]
		{
			get
			{
				if (columnName == nameof(NewGroupName))
					return GetNewGroupNameErrorString();
				if (columnName == nameof(StartId))
					return GetStartIdErrorString();
				return null;
			}
		}

		private string GetStartIdErrorString()
		{
			if (!int.TryParse(StartId, out var startId))
				return $"{nameof(StartId)} must be a number";
			// Zero passes, so the initial "0" is valid; "-1" fails here, while "abc" already fails
			// the parse above.
			if (startId < 0)
				return $"{nameof(StartId)} must be positive";

			return null;
		}

		private string GetNewGroupNameErrorString()
		{
			// This runs before the whitespace rule, so a blank name that is also in
			// ExistingGroupNames reports the duplicate message; a null ExistingGroupNames skips
			// this check.
			if (ExistingGroupNames?.Contains(NewGroupName) == true)
				return "Group name already exists";
			if (string.IsNullOrWhiteSpace(NewGroupName))
				return "Group name must contain characters";

			return null;
		}

		public string Error
		{
			get
			{
				var errors = new List<(string Property, string Error)>
				{
					(nameof(NewGroupName), GetNewGroupNameErrorString()),
					(nameof(StartId), GetStartIdErrorString()),
				};

				errors.RemoveAll(x => x.Error == null);

				if (errors.Count == 0)
					return null;

				var sb = new StringBuilder();
				foreach (var (property, error) in errors)
					sb.AppendLine($"{property}: {error}");

				return sb.ToString();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			OnPropertyChanged(propertyName);
			OnPropertyChanged(nameof(IsValid));

			return true;
		}
	}
}
