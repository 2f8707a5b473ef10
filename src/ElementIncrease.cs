/*
 * Serializable record of one element-driven change to a beast: the player region, the beast and
 * its UI object, the effect applied, the change before and after capping, a grouping value, and an
 * overriding effect with its own change; the constructor only copies its arguments into fields.
 */
using static BeastModel;

[System.Serializable]
public class ElementIncrease {
  public Element playerRegion;
  public Beast beast;
  public UIBeast uiBeast;
  public ElementEffect elementEffect;
  public int uncappedChangeDueToElement;
  public int cappedChangeDueToElement;
  public int elementGrouping;
  public ElementEffect overiddenElementEffect;
  public int overriddenChangeDueToElement;

  public ElementIncrease(Element playerRegion, Beast beast, UIBeast uiBeast, ElementEffect elementEffect, int uncappedChangeDueToElement, int cappedChangeDueToElement, int elementGrouping, ElementEffect overriddenElementEffect, int overriddenChangeDueToElement) {
    this.playerRegion = playerRegion;
    this.beast = beast;
    this.uiBeast = uiBeast;
    this.elementEffect = elementEffect;
    this.uncappedChangeDueToElement = uncappedChangeDueToElement;
    this.cappedChangeDueToElement = cappedChangeDueToElement;
    this.elementGrouping = elementGrouping;
    overiddenElementEffect = overriddenElementEffect;
    this.overriddenChangeDueToElement = overriddenChangeDueToElement;
  }
}
