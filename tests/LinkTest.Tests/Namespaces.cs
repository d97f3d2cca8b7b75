// Service.cs names the app's view namespace, whose classes are all WPF and stay out of this
// project: the namespace is declared here (empty) so that its using directive resolves.
namespace Applications.Shared.View
{
}
