using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using TicketingFront.Pages;
using Xunit;

namespace TicketingFront.Tests;

public class TicketListTests : BackendTestContext
{
    private static string[] RowIds(IRenderedComponent<CurrentTicketsComponent> page) =>
        page.FindAll("tbody tr td:first-child a").Select(a => a.TextContent).ToArray();

    [Fact]
    public void CurrentList_ShowsFirstPage_AndNextButtonLoadsSecond()
    {
        SignInTechnician();
        var page = Render<CurrentTicketsComponent>();

        page.WaitForAssertion(() => Assert.Equal(10, RowIds(page).Length));
        Assert.Equal("16", RowIds(page)[0]);
        Assert.Equal("ticket/16", page.Find("tbody tr a").GetAttribute("href"));
        Assert.Equal("fa fa-circle text-info", page.Find("tbody tr td:last-child i").ClassName);
        Assert.Contains("صفحه 1 از 2", page.Find("nav p").TextContent);

        page.Find("nav button").Click();

        // Page two keeps the remaining three open tickets, still newest first.
        page.WaitForAssertion(() => Assert.Equal(new[] { "6", "5", "4" }, RowIds(page)));
        Assert.Contains("صفحه 2 از 2", page.Find("nav p").TextContent);
        Assert.Equal("قبلی", page.Find("nav button").TextContent);
    }

    [Fact]
    public void ClosedList_ShowsClosedTicketsOnly()
    {
        SignInTechnician();
        var page = Render<ClosedTicketsComponent>();

        page.WaitForAssertion(() => Assert.Equal(new[] { "3", "2", "1" },
            page.FindAll("tbody tr td:first-child a").Select(a => a.TextContent)));
        Assert.Contains("صفحه 1 از 1", page.Find("nav p").TextContent);
        // With a single page there is no paging button.
        Assert.Empty(page.FindAll("nav button"));
    }

    [Fact]
    public void BothLists_SendUserWithoutTechnicianClaimToLogin()
    {
        Render<ClosedTicketsComponent>();
        Assert.EndsWith("/login", CurrentUri);

        // Back to the root first, so the next check cannot pass on the closed list's earlier
        // redirect.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/");
        var current = Render<CurrentTicketsComponent>();
        current.WaitForAssertion(() => Assert.EndsWith("/login", CurrentUri));
        Assert.Empty(current.FindAll("table"));
    }

    [Fact]
    public async Task CurrentList_ShowsSubmittedTicketFirst_AndCustomerReplies()
    {
        SignInTechnician();
        var page = Render<CurrentTicketsComponent>();
        WaitForHubHandlers(page, 2);

        var id = await SubmitTicketAsync("تیکت تازه");

        // The new ticket is the newest, so it heads the list with no reload.
        page.WaitForAssertion(() => Assert.Equal(id, RowIds(page)[0]));
        Assert.Equal("شما 1 تیکت جدید دارید", page.Find(".alert-info").TextContent);
        Assert.NotNull(page.Find("tbody tr .fa-circle.text-primary"));

        await CustomerRepliesAsync("9");

        // Ticket 9 is open, and the customer's reply on it raises a warning naming it.
        page.WaitForAssertion(() => Assert.Contains("تیکت به شناسه 9 ", page.Find(".alert-warning").TextContent));
    }

    [Fact]
    public async Task Counter_CountsEventsWhileClosedListIsOpen_AndCurrentListResetsIt()
    {
        SignInTechnician();
        var closed = Render<ClosedTicketsComponent>();
        WaitForHubHandlers(closed, 2);

        await SubmitTicketAsync("یک");
        // The count renders nothing on this page, so there is no render to wait for.
        await Task.Delay(500);
        Assert.Equal(1, Counter.Number);

        await DisposeComponentsAsync();
        await CustomerRepliesAsync("9");
        await Task.Delay(500);
        // Still 1: the closed list's handlers went with it on disposal, so this event is not
        // counted.
        Assert.Equal(1, Counter.Number);

        Render<CurrentTicketsComponent>();
        // No wait needed: the current list clears the counter as it first renders.
        Assert.Equal(0, Counter.Number);
    }

    [Fact]
    public async Task PagesLeftWhileLoading_KeepNoConnection()
    {
        SignInTechnician();
        Render<ClosedTicketsComponent>();
        Render<TicketComponent>(parameters => parameters.Add(p => p.Id, "6"));

        await DisposeComponentsAsync();
        // Long enough for any connection that the abandoned loads might still open to be up before
        // the event is raised.
        await Task.Delay(1000);
        await SubmitTicketAsync("یک");
        await Task.Delay(500);

        // Zero: neither disposed page counted the submission.
        Assert.Equal(0, Counter.Number);
    }
}
