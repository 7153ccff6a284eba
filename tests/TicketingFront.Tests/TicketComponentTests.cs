using Bunit;
using TicketingFront.Pages;
using Xunit;

namespace TicketingFront.Tests;

public class TicketComponentTests : BackendTestContext
{
    private IRenderedComponent<TicketComponent> RenderTicket(string id)
    {
        var page = Render<TicketComponent>(parameters => parameters.Add(p => p.Id, id));
        page.WaitForElement(".ticketDetail");
        return page;
    }

    private static string[] Messages(IRenderedComponent<TicketComponent> page) =>
        page.FindAll(".ticketDetail .card-text").Select(p => p.TextContent).ToArray();

    [Fact]
    public void Thread_ShowsMessagesOldestFirst_WithAttachmentLinksUnderBackendUrl()
    {
        var ticket = Store.Find("6");
        // Dated a day before the ticket but appended last, so seeing it first shows the page
        // orders messages by date.
        Store.AddDetail(ticket.TicketDetails[0].Id, "پیام قدیمی تر", false, ticket.CreatedDate.AddDays(-1));

        var page = RenderTicket("6");

        Assert.Equal(new[] { "پیام قدیمی تر", "لطفا بررسی کنید." }, Messages(page));
        Assert.Contains("6", page.Find("p").TextContent);
        Assert.Contains("اضطراری", page.Markup);
        Assert.Contains("نام کاربر: مریم احمدی", page.Find(".ticketDetail .badge").TextContent);
        // The stored relative URL files/guide.txt gets the backend URL and a slash in front.
        Assert.Equal(BackendUrl + "/files/guide.txt", page.Find(".ticketDetail a").GetAttribute("href"));
    }

    [Fact]
    public async Task AnotherTicketsRoute_ShowsThatTicket_OverTheSameConnection()
    {
        SignInTechnician();
        var page = RenderTicket("6");
        WaitForHubHandlers(page, 3);

        // A new Id on the same instance, as when the route moves to another ticket.
        page.Render(parameters => parameters.Add(p => p.Id, "7"));

        page.WaitForAssertion(() => Assert.Equal("شناسه تیکت: 7", page.Find("p").TextContent));
        await Task.Delay(500);
        await CustomerRepliesAsync("9");
        await Task.Delay(500);
        // Exactly 1: the reply on ticket 9, not the one shown, is handled after the switch, and
        // only once.
        Assert.Equal(1, Counter.Number);
    }

    [Fact]
    public void Reply_IsSentAsResponse_ThreadFetchedAgainAndScrolled_BlankSendsNothing()
    {
        SignInTechnician();
        JSInterop.SetupVoid("scrollToEnd", _ => true);
        var page = RenderTicket("16");

        page.Find("button.btn-primary").Click();
        // The blank click posted nothing: ticket 16 still has only its seeded message.
        Assert.Single(Store.Find("16").TicketDetails);

        page.Find("textarea").Change("پاسخ کارشناس");
        page.Find("button.btn-primary").Click();

        page.WaitForAssertion(() => Assert.Equal("پاسخ کارشناس", Messages(page).Last()));
        // The technician claim made it a response, so it carries the response class.
        Assert.Contains("response", page.FindAll(".ticketDetail").Last().ClassList);
        page.WaitForAssertion(() => JSInterop.VerifyInvoke("scrollToEnd"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CloseButton_ClosesTicketOnlyWhenConfirmed(bool confirmed)
    {
        SignInTechnician();
        JSInterop.Setup<bool>("confirm", _ => true).SetResult(confirmed);
        var page = RenderTicket("16");
        var uriBefore = CurrentUri;

        page.Find("button.btn-danger").Click();

        if (confirmed)
        {
            page.WaitForAssertion(() => Assert.Equal("http://localhost/", CurrentUri));
        }
        else
        {
            Assert.Equal(uriBefore, CurrentUri);
        }
        var closed = Render<ClosedTicketsComponent>();
        closed.WaitForElement("tbody tr");
        // Ticket 16 is the newest, so once closed it shows on the closed list's first page.
        Assert.Equal(confirmed, closed.FindAll("tbody tr td:first-child a").Any(a => a.TextContent == "16"));
    }
}
