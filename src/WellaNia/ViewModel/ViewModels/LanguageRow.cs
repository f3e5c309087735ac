/*
 * Holds one translation entry with key, source, target and project text. Every setter raises
 * PropertyChanged so bindings refresh, even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace WellaNia.ViewModel.ViewModels
{
	public class LanguageRow : INotifyPropertyChanged, IEquatable<LanguageRow>
	{
		private string _key;
		private string _source;
		private string _target;
		private string _project;

		public LanguageRow()
		{
			
		}
		public LanguageRow(string key, string source, string target)
		{
			_key = key;
			_source = source;
			_target = target;
		}

		public string Key
		{
			get => _key;
			set
			{
				_key = value;
				OnPropertyChanged(nameof(Key));
			}
		}

		public string Source
		{
			get => _source;
			set
			{
				_source = value;
				OnPropertyChanged(nameof(Source));
			}
		}

		public string Target
		{
			get => _target;
			set
			{
				_target = value;
				OnPropertyChanged(nameof(Target));
			}
		}

		public string Project
		{
			get => _project;
			set
			{
				_project = value;
				OnPropertyChanged(nameof(Project));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Rows match on Key, and on Project only when other has one. {Key "a", Project "p"} equals
		/// {Key "a", Project null} but not {Key "a", Project "q"}.
		/// </summary>
		public bool Equals(LanguageRow other)
		{
			return other.Key.Equals(Key) && (other.Project == null || other.Project.Equals(Project));
		}
	}
}
