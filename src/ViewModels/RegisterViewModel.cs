/*
 * Drives a user registration dialog: it loads provinces, cascades through cities, areas and
 * streets, and submits the account with the chosen location to the shared AppService. Each
 * location id setter, when given a non-null id, fetches the next level on a background task. On
 * the dialog's dispatcher it then clears the lower ids, refills that level's collection and
 * selects its first entry, which triggers the next level's fetch. IsLoading tracks these fetches
 * and disables SubmitCommand while true, and ReportFailure is the common error path for every
 * fetch. Submission checks the fields in order and registers synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LorneTro.Api.Models;
using LorneTro.Commands;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using LorneTro.Services;
using LorneTro.Views;

namespace LorneTro.ViewModels
{
    class RegisterViewModel : INotifyPropertyChanged
    {
        private bool isLoading;

        /// <summary>
        /// The view itself: its named controls are read for validation and focus, and its
        /// dispatcher carries every UI update made from background tasks.
        /// </summary>
        private readonly RegisterDialog dialog;
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly ObservableCollection<Province> provinces = new ObservableCollection<Province>();
        private readonly ObservableCollection<City> cities = new ObservableCollection<City>();
        private readonly ObservableCollection<Area> areas = new ObservableCollection<Area>();
        private readonly ObservableCollection<Street> streets = new ObservableCollection<Street>();
        private AppService service = AppService.Instance;
        private int? provinceId;
        private int? cityId;
        private int? areaId;
        private int? streetId;
        public RegisterViewModel(RegisterDialog dialog)
        {
            this.dialog = dialog;
            // Binds the dialog to this instance; the province fetch waits for the Loaded event.
            this.dialog.DataContext = this;
            this.dialog.Loaded += Dialog_Loaded;
            // Checks run in a fixed order and stop at the first failure, focusing a control and
            // warning. The order is: user name not blank after trimming, password not empty, both
            // passwords equal, then province, city, area and street each chosen. The command is
            // disabled while any list is loading.
            this.SubmitCommand = new RelayCommand((_) => 
            {
        

                if (dialog.userNameTextBox.Text.Trim().Length == 0)
                {
                    dialog.userNameTextBox.Focus();
                    Platform.Warning(this.dialog, "账号不能为空");
                    return;
                }
                var password = dialog.passwordBox.Password;
                var confirmPassword = dialog.confirmPasswordBox.Password;
                if (dialog.passwordBox.Password.Length == 0)
                {
                    dialog.passwordBox.Focus();
                    Platform.Warning(this.dialog, "密码不能为空");
                    return;
                }
                if (string.Compare(password, confirmPassword) != 0) 
                {
                    dialog.confirmPasswordBox.Focus();
                    Platform.Warning(this.dialog, "两次输入的密码不一致");
                    return;
                }
                if (provinceId == null) 
                {
                    dialog.provinceComboBox.Focus();
                    Platform.Warning(this.dialog, "省份不能为空");
                    return;
                }
                if (cityId == null)
                {
                    dialog.cityComboBox.Focus();
                    Platform.Warning(this.dialog, "城市不能为空");
                    return;
                }
                if (areaId == null)
                {
                    dialog.areaComboBox.Focus();
                    Platform.Warning(this.dialog, "区不能为空");
                    return;
                }
                if (streetId == null) 
                {
                    dialog.cityComboBox.Focus();
                    Platform.Warning(this.dialog, "乡镇/街道不能为空");
                    return;
                }
                try
                {
                    // Register runs synchronously on the UI thread. Any exception it throws is
                    // caught below and its message shown, leaving the dialog open for another
                    // attempt.
                    this.service.Register(new UserRegisterRequest()
                    {
                        Name = Username.Trim(),
                        Password = password,
                        ProvinceId = provinceId.Value,
                        CityId = cityId.Value,
                        AreaId = areaId.Value,
                        StreetId = streetId.Value
                    });
                    Platform.Information(this.dialog, "注册成功");
                    // Setting DialogResult to true lets the caller of ShowDialog see that
                    // registration succeeded.
                    this.dialog.DialogResult = true;
                    this.dialog.Close();
                }
                catch (Exception e) 
                {
                    Platform.Error(this.dialog, e.Message);
                }
            }, _ => !isLoading);
        }

        public bool IsLoading 
        {
            get 
            {
                return isLoading;
            }
            set 
            {
                if (isLoading == value)
                    return;
                isLoading = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsLoading)));
            }
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Load();
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public ICommand SubmitCommand { get; }

        public IEnumerable<Province> Provinces => provinces;

        public IEnumerable<City> Cities => cities;

        public IEnumerable<Area> Areas => areas;

        public IEnumerable<Street> Streets => streets;

        /// <summary>
        /// Worked case: Load sets ProvinceId to the first province, say 11, and GetCities(11)
        /// returns cities 1101 and 1102. On the dispatcher the street, area and city ids go to
        /// null, the list is refilled and CityId becomes 1101. That setter then fetches the areas
        /// for 1101, and so on down to streets.
        /// </summary>
        public int? ProvinceId 
        {
            get 
            {
                return provinceId;
            }
            set 
            {
                if (provinceId == value)
                    return;
                provinceId = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(ProvinceId)));
                // Setting null only notifies and never starts a fetch, which lets the callbacks
                // clear lower levels without extra requests.
                if (provinceId != null)
                {
                    IsLoading = true;
                    // The fetch reads provinceId.Value when the task runs, not when the setter was
                    // called.
                    Task.Factory.StartNew(() => 
                    {
                        return this.service.GetCities(provinceId.Value);
                    }).ContinueWith((task) =>
                    {
                        // A service failure is shown to the user and clears IsLoading before
                        // task.Result is read.
                        if (ReportFailure(task))
                            return;
                        IEnumerable<City> items = task.Result;
                        dialog.Dispatcher.Invoke(new Action(() => 
                        {
                            // IsLoading goes false here, but the CityId assignment below sets it
                            // true again for the areas fetch. It therefore stays true until the
                            // last level finishes, unless the city list is empty and CityId stays
                            // null.
                            IsLoading = false;
                            cities.Clear();                      
                            // Lower ids are cleared before the first city is chosen. Without this,
                            // a new first city with the same id as before would hit the equality
                            // guard, and its areas would not be fetched again.
                            StreetId = default(int?);
                            AreaId = default(int?);
                            CityId = default(int?);
                            foreach (var item in items)
                            {
                                cities.Add(item);
                            }
                            CityId = items.FirstOrDefault()?.Id;
                        }));
                    });
                }
            }
        }

        public int? CityId 
        {
            get 
            {
                return cityId;
            }
            set 
            {
                if (cityId == value)
                    return;
                cityId = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CityId)));
                if (cityId != null)
                {
                    IsLoading = true;
                    Task.Factory.StartNew(() => 
                    {
                        return this.service.GetAreas(cityId.Value);
                    }).ContinueWith((task) =>
                    {
                        if (ReportFailure(task))
                            return;
                        IEnumerable<Area> items = task.Result;
                        dialog.Dispatcher.Invoke(new Action(() => 
                        {
                            // The ids are cleared before IsLoading is reset, the reverse of the
                            // province callback, with the same effect.
                            AreaId = default(int?);
                            StreetId = default(int?);
                            IsLoading = false;
                            areas.Clear();
                            foreach (var item in items)
                            {
                                areas.Add(item);
                            }
                            AreaId = items.FirstOrDefault()?.Id;
                        }));
                    });

                }
            }
        }

        public int? AreaId 
        {
            get 
            {
                return areaId;
            }
            set 
            {
                if (areaId == value)
                    return;
                areaId = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(AreaId)));
                if (areaId != null)
                {
                    IsLoading = true;
                    Task.Factory.StartNew(() => 
                    {
                        return this.service.GetStreets(areaId.Value);
                    }).ContinueWith((task) =>
                    {
                        if (ReportFailure(task))
                            return;
                        IEnumerable<Street> items = task.Result;
                        dialog.Dispatcher.Invoke(new Action(() => 
                        {
                            // Streets end the cascade: assigning StreetId starts no fetch, so
                            // IsLoading stays false from here on.
                            streets.Clear();
                            StreetId = default(int?);
                            IsLoading = false;
                            foreach (var item in items)
                            {
                                streets.Add(item);
                            }
                            StreetId = items.FirstOrDefault()?.Id;
                        }));
                    });

                }
            }
        }

        public int? StreetId 
        {
            get 
            {
                return streetId;
            }
            set 
            {
                if (streetId == value)
                    return;
                streetId = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(StreetId)));
            }
        }
        /// <summary>
        /// Returns true for a faulted task, after clearing IsLoading and showing GetBaseException's
        /// message on the dispatcher. That message comes from the innermost cause rather than from
        /// the AggregateException wrapper.
        /// </summary>
        private bool ReportFailure(Task task)
        {
            if (!task.IsFaulted)
                return false;
            dialog.Dispatcher.Invoke(new Action(() =>
            {
                IsLoading = false;
                Platform.Error(this.dialog, task.Exception.GetBaseException().Message);
            }));
            return true;
        }
        private void RegisterAction()
        {
            
        }
        /// <summary>
        /// Starts the cascade on Loaded: it fetches provinces and selects the first one, which in
        /// turn starts the city fetch.
        /// </summary>
        public void Load() 
        {
            IsLoading = true;
            Task.Factory.StartNew<IEnumerable<Province>>(() => 
            {
                return this.service.GetProvinces();
            }).ContinueWith((task) => 
            {
                if (ReportFailure(task))
                    return;
                IEnumerable<Province> items = task.Result;
                dialog.Dispatcher.Invoke(new Action(() => 
                {
                    IsLoading = false;
                    provinces.Clear();
                    foreach (var item in items)
                    {
                        provinces.Add(item);
                    }
                    ProvinceId = items.FirstOrDefault()?.Id;
                }));
            });
        }
    }
}
