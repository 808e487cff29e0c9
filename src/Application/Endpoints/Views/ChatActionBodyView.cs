/*
 * Record holding one integer, ExpectedVersion; ChatResultActionView uses it as its optional Body.
 */
namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record ChatActionBodyView(int ExpectedVersion);
