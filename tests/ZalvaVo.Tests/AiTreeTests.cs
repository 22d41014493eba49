/*
 * Checks that an AiTreeData tree, with its skin, preferences and node lists, survives a round trip
 * through XML by each entry point: Read, the IDataProvider XmlString setter and the IXmlProvider
 * Xml node. Also checks that the item list adds, inserts and removes items correctly. The sample
 * tree comes from DoubleFaceTests.SampleTree.
 */
using System.Xml;
using ZalvaVo.Data.AiTree;
using ZalvaVo.DoubleFace.Data;
using Xunit;

namespace ZalvaVo.Tests
{
	public class AiTreeTests
	{
		static string Text(AiTreeData tree)
		{
			return ((IDataProvider)tree).XmlString;
		}

		[Fact]
		public void TreeGoesToXmlAndBackByEachWay()
		{
			string xml = Text(DoubleFaceTests.SampleTree());
			// The tree is written as one aiObject element that names its class by full assembly
			// name. These asserts pin the attribute order and the escaping of each part.
			Assert.Contains("<aiObject classname=\"ZalvaVo.Data.AiTree.AiTreeData, ZalvaVo.AiTreeDataProvider, Version=", xml);
			Assert.Contains("<Skin name=\"blue\" src=\"skins/blue\"><Pref name=\"back\" type=\"color\" value=\"#00f\"/></Skin>", xml);
			Assert.Contains("<Data selectedNodesData=\"d1\" selectedNodesId=\"n1\" openNodes=\"n1\" openDepths=\"2\">", xml);
			Assert.Contains("<AiTreeNode Text=\"Root &lt;&amp;&gt; &quot;1&quot;\" Icon=\"folder.gif\" OpenedIcon=\"open.gif\" Url=\"http://zalvavo/?a=1&amp;b=2\" Target=\"main\" Method=\"GET\" id=\"n1\" Data=\"d1\" color=\"red\"><AiTreeNode Text=\"Child\"", xml);

			AiTreeData read = new AiTreeData();
			Assert.True(read.Read(xml));
			// Writing the tree that was read must give the identical string, not just equal
			// content.
			Assert.Equal(xml, Text(read));
			Assert.Equal("Grandchild", read[0].ChildItems[0].ChildItems[0].Text);
			Assert.Equal("red", read[0].GetFields("color"));

			AiTreeData set = new AiTreeData();
			((IDataProvider)set).XmlString = xml;
			Assert.Equal(xml, Text(set));

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			AiTreeData fromNode = new AiTreeData();
			((IXmlProvider)fromNode).Xml = doc.SelectSingleNode("/Zalvavo/aiObject");
			Assert.Equal(xml, Text(fromNode));
		}

		[Fact]
		public void ReadOfXmlWithoutATreeIsFalse()
		{
			Assert.False(new AiTreeData().Read("<Zalvavo><other/></Zalvavo>"));
		}

		[Fact]
		public void QuotesAndAmpersandsInSkinAndNodeListsComeBack()
		{
			AiTreeData tree = DoubleFaceTests.SampleTree();
			// Quotes, ampersands and angle brackets in skin attributes and in list entries must
			// come back unchanged after escaping.
			tree.Skin = new AiSkin("a \"b\" & c", "skins?x=1&y=<2>");
			tree.SelectedNodesData.Add("d&\"2\"");
			tree.OpenNodes.Add("<n2>");
			AiTreeData read = new AiTreeData();
			Assert.True(read.Read(Text(tree)));
			Assert.Equal("a \"b\" & c", read.Skin.Name);
			Assert.Equal("skins?x=1&y=<2>", read.Skin.Src);
			Assert.Equal("d&\"2\"", read.SelectedNodesData[1]);
			Assert.Equal("<n2>", read.OpenNodes[1]);
		}

		[Fact]
		public void DomFormOfTreeItemSkinAndPreferenceCanBeSetBack()
		{
			AiTreeData tree = DoubleFaceTests.SampleTree();
			XmlNode node = ((IXmlProvider)tree).Xml;
			Assert.Equal("aiObject", node.Name);
			Assert.Equal("n1", node.SelectSingleNode("Data").Attributes["selectedNodesId"].Value);
			AiTreeData back = new AiTreeData();
			((IXmlProvider)back).Xml = node;
			Assert.Equal(Text(tree), Text(back));

			AiTreeItem item = new AiTreeItem();
			item.Xml = tree[0].Xml;
			Assert.Equal(tree[0].XmlString, item.XmlString);

			AiSkin skin = new AiSkin();
			skin.Xml = tree.Skin.Xml;
			Assert.Equal(tree.Skin.XmlString, skin.XmlString);

			AiPreference pref = new AiPreference();
			pref.Xml = ((AiPreference)tree.Skin.Preferences["back"]).Xml;
			// A preference is written as a self-closing Pref element.
			Assert.Equal("<Pref name=\"back\" type=\"color\" value=\"#00f\"/>", pref.XmlString());
		}

		[Fact]
		public void ItemsAreAddedInsertedAndRemoved()
		{
			AiTreeData tree = new AiTreeData();
			tree.Add().Text = "b";
			tree.Insert(0).Text = "a";
			AiTreeItem c = new AiTreeItem();
			c.Text = "c";
			tree.Add(c);
			Assert.Equal(3, tree.Count);
			Assert.Equal("a", tree[0].Text);
			Assert.Same(c, tree[2]);
			// Removing index 1 ("b") moves "c" to index 1. Remove(5) is past the remaining two
			// items, and the test expects it to change nothing.
			tree.Remove(1);
			tree.Remove(5);
			Assert.Equal("c", tree[1].Text);
			tree.Skin = new AiSkin();
			tree.Clear();
			Assert.Equal(0, tree.Count);
			// Clear also drops the skin, not only the items.
			Assert.Null(tree.Skin);
		}
	}
}
