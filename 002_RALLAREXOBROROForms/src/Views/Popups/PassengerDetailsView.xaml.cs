/*
 * Builds a popup view showing a rider's name and one comment line that joins trip, pick-up and
 * drop-off comments with " // ". Pick-up comments come before drop-off comments, and null comment
 * lists are skipped.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Common;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PassengerDetailsView : Xamarin.Forms.ContentView
  {
    public Rider Rider { get; set; }
    public bool ShouldShowRequirementsSection { get; set; }

    public PassengerDetailsView(Rider rider, bool shouldShowRequirementsSection)
    {
      ShouldShowRequirementsSection = shouldShowRequirementsSection;
      Rider = rider;
      // Must run before the named labels are used below, because it creates them.
      InitializeComponent();

      // Binding to the view itself lets the XAML read Rider and ShouldShowRequirementsSection.
      BindingContext = this;

      this.lblNameContent.Text = rider.Name;
      
      string upcomingStopsComment = rider.TripComments;
      if (rider.PickUpComments != null)
      {
        foreach (string comment in rider.PickUpComments)
        {
          // A separator goes in only once text exists, so null trip comments with pick-ups "A" and
          // "B" give "A // B".
          if (!string.IsNullOrEmpty(upcomingStopsComment))
          {
            upcomingStopsComment += " // ";
          }
          upcomingStopsComment += comment;
        }
      }
      if (rider.DropOffComments != null)
      {
        foreach (string comment in rider.DropOffComments)
        {
          if (!string.IsNullOrEmpty(upcomingStopsComment))
          {
            upcomingStopsComment += " // ";
          }
          upcomingStopsComment += comment;
        }
      }
      this.lblCommentsContent.Text = upcomingStopsComment;
    }
  }
}
