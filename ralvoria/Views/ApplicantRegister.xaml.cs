/*
 * Registers an applicant by posting name, phone, email and the chosen nationality as form fields
 * to an admissions endpoint, then shows the server's reply in an alert. The click handler checks
 * internet access first. It then shows a loading dialog for the whole request and requires a
 * nationality selection before anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using ralvoria.Libraries;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralvoria.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ApplicantRegister : ContentPage
	{

		public ApplicantRegister()
		{
			InitializeComponent();
		}

		async void CmdRegister_Clicked(object sender, EventArgs e)
		{
			// Without internet access nothing is sent; only a connection alert appears.
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// Disposing the loading dialog when this block ends hides it on every path,
				// including errors and the validation alert.
				using (UserDialogs.Instance.Loading("Registering...", null, null, true))
				{
					// SelectedIndex is -1 when nothing is picked. Only nationality is checked, so
					// empty text fields are still sent.
					if (txtNationality.SelectedIndex >= 0)
					{
						try
						{
							using (HttpClient client = new HttpClient())
							{
								client.BaseAddress = new System.Uri(MobileConfig.AdmissionsLink);

								var content = new FormUrlEncodedContent(new[]
												   {
																new KeyValuePair<string, string>("op", "Register"),
																new KeyValuePair<string, string>("fullnames", txtFullname.Text),
																new KeyValuePair<string, string>("phone", txtPhone.Text),
																new KeyValuePair<string, string>("email",txtEmail.Text),
																new KeyValuePair<string, string>("nationality",txtNationality.SelectedItem.ToString() ?? "")
											   });

								// The relative path is resolved against BaseAddress. The response
								// body is shown whatever its HTTP status, since the status isn't
								// checked.
								var result = await client.PostAsync("api.aspx", content);
								string resultContent = await result.Content.ReadAsStringAsync();

								await base.DisplayAlert("NORNETOR Mobile ", resultContent, "OK");
							}
						}
						catch (Exception ex)
						{
							// Shows the inner exception's message when there is one, since
							// request failures often carry the useful detail there; falls back to
							// the outer exception's message.
							await base.DisplayAlert("General Error!  ", (ex.InnerException ?? ex).Message ?? "", "Ok");
						}
					}
					else
					{
						await base.DisplayAlert("NORNETOR Mobile ", "Data Error! Please Enter valid information and try again", "OK");
					}
				}
			}
			else
			{
				await DisplayAlert("Connection Error!", "No Internet Connection. Please Check", "Ok");
			}
		}
	}
}
