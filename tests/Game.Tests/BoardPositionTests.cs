using Xunit;

public class BoardPositionTests
{
    [Fact]
    public void OnlyOrthogonalNeighboursAreAdjacent()
    {
        BoardPosition tCenter = new BoardPosition(2, 3);
        Assert.True(tCenter.IsAdjacentTo(new BoardPosition(1, 3)));
        Assert.True(tCenter.IsAdjacentTo(new BoardPosition(2, 4)));
        Assert.False(tCenter.IsAdjacentTo(new BoardPosition(3, 4)));
        Assert.False(tCenter.IsAdjacentTo(new BoardPosition(2, 3)));
    }
}
