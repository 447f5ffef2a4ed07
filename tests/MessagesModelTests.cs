/*
 * Checks that MessagesModel.Add removes the "%msg=" marker from ExceptionData parameters, keeps
 * any text before it, and puts each new message at the top of its BindingList.
 */
using System.ComponentModel;
using Common.Model;
using LaerdalSimulatorAPI;
using Xunit;

public class MessagesModelTests
{
    [Fact]
    public void AddStripsTheMessageMarkerAndPutsTheNewestFirst()
    {
        MessagesModel model = new MessagesModel();
        model.Add(new ExceptionData { Parameters = "%msg=first" });
        model.Add(new ExceptionData { Parameters = "code=2 %msg=second" });

        BindingList<ExceptionData> list = (BindingList<ExceptionData>)model.GetBindingData();
        Assert.Equal(new[] { "code=2 second", "first" }, new[] { list[0].Parameters, list[1].Parameters });
    }
}
