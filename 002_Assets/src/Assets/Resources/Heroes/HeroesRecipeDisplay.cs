// One recipe shown in a hero slot: the recipe display and the label under it.
public class HeroesRecipeDisplay
{
    public FRecipeDisplay mRecipeDisplay;
    public FLabel mRecipeDisplayLabel;
}
