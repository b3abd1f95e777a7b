// The namespace that UsageDetailsPage.xaml.cs imports. No served package has it, and the
// application uses none of its members, so it is declared empty.
namespace LocalizeExtension
{
}
