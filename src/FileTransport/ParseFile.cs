/*
 * Converts one XML transfer file into a zipped Access database shaped by a template. The
 * constructor reads a comparison XML file once into three lookup lists: Action mappings, field
 * mappings and value translation tables. Each parseFile call then reloads the template into an
 * empty DataSet and rebuilds modelKeys. It flattens the department and person nodes into
 * name/value pairs through those lists. It fills one set of rows per person per table and drops
 * tables without data. Finally it writes the tables into a fresh .mdb under parseDir\temp and zips
 * it into parseDir. LoadModel must run before fillDataToDataSet, because the sort_index columns
 * read the modelKeys that LoadModel fills.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Collections;
using System.Data.OleDb;

namespace Fetch.Common.FileTransport
{
	/// <summary>
	/// The comparison lists are loaded once and reused by every parseFile call, while persons, myDS
	/// and modelKeys are rebuilt on each call.
	/// </summary>
	public class ParseFile
	{
		private string sysCompFilePath;
		/// <summary>
		/// BASE entries whose Name is a "|"-joined node path and whose Target is the output field
		/// name. Several entries may share a Name, but getXmlNodes only uses the Target of the
		/// first one.
		/// </summary>
		private ArrayList commonCompList;
		/// <summary>
		/// One EnumComparison per other child of ROOT, found later by the element name of the node
		/// that holds a raw value.
		/// </summary>
		private ArrayList enumCompList;
		/// <summary>
		/// OPERATE entries that map a person's Action attribute to the Target stored as
		/// Person.Oper, which later fills the stat columns.
		/// </summary>
		private ArrayList operatorCompList;
		private ArrayList persons;
		/// <summary>
		/// Points at the current run's .mdb file. getOleDbConnection returns null while this is
		/// empty.
		/// </summary>
		private string accessConnectionString = "";
		private OleDbConnection oleDbConnection1;

		/// <summary>
		/// Attri pairs from "Table|Column" to "Table|Key" for template columns that carry a Key
		/// attribute; the sort_index columns use them to find which field to copy.
		/// </summary>
		private ArrayList modelKeys;
		
		private XmlDocument compXmlDoc;
		private DataSet myDS;
		/// <summary>
		/// LoadModel checks this with File.Exists and loads it as one XML document, so it must name
		/// a file.
		/// </summary>
		private string templateDir;
		/// <summary>
		/// Load runs here, so a missing or malformed comparison file makes construction throw.
		/// </summary>
		public ParseFile(string sysCompFilePath,string templateDir)
		{
			this.sysCompFilePath = sysCompFilePath;
			this.templateDir = templateDir;
			commonCompList = new ArrayList();
			enumCompList = new ArrayList();
			operatorCompList = new ArrayList();
			persons = new ArrayList();
			modelKeys = new ArrayList();
			compXmlDoc = new XmlDocument();
			Load();
		}
		private void Load()
		{
			compXmlDoc.Load(sysCompFilePath);
			// Children of ROOT are split by name: OPERATE holds Action mappings, BASE holds field
			// mappings, and every other element is an enum translation table keyed by its own
			// element name. Only element children are entries; comments are skipped.
			XmlNodeList nodes = compXmlDoc.SelectSingleNode("ROOT").SelectNodes("*");
			// OPERATE and BASE are matched with their names upper-cased, so their case does not
			// matter; every other element is stored under its exact name.
			foreach(XmlNode node in nodes)
			{
				// The cast holds because SelectNodes("*") returns only elements.
				XmlElement nodeElement = (XmlElement)node;
				if(nodeElement.Name.ToUpper() == "OPERATE")
				{
					XmlNodeList childList = nodeElement.SelectNodes("*");
					foreach(XmlElement child in childList)
					{
						CommonComparison constCompa = new CommonComparison();
						constCompa.Name = child.GetAttribute("NAME");
						constCompa.Target = child.GetAttribute("TARGET");
						constCompa.Agent = child.GetAttribute("Agent");
						constCompa.Value = "";
						operatorCompList.Add(constCompa);
					}
					continue;
				}
				if(nodeElement.Name.ToUpper() == "BASE")
				{
					XmlNodeList childList = nodeElement.SelectNodes("*");
					foreach(XmlElement child in childList)
					{
						CommonComparison constCompa = new CommonComparison();
						constCompa.Name = child.GetAttribute("NAME");
						constCompa.Target = child.GetAttribute("TARGET");
						constCompa.Agent = child.GetAttribute("Agent");
						constCompa.Value = "";
						commonCompList.Add(constCompa);
					}
					continue;
				}
				// A duplicate table name adds a second EnumComparison, but getEnumComparison
				// returns the first one it finds.
				EnumComparison enumComparison = new EnumComparison(nodeElement.Name,nodeElement.GetAttribute("TARGET"));
				XmlNodeList xl = nodeElement.SelectNodes("*");
				foreach(XmlElement child in xl)
				{
					// Each child maps a raw value (NAME) to a replacement (TARGET). When it has an
					// Agent, the mapping only applies if getAgentAttri finds all of its conditions
					// true.
					enumComparison.Add(child.GetAttribute("NAME"),child.GetAttribute("TARGET"),"",child.GetAttribute("Agent"));
				}
				enumCompList.Add(enumComparison);
			}
		}
		/// <summary>
		/// Linear, case-sensitive search that returns the first match or null; parseFile throws
		/// when it gets null.
		/// </summary>
		public CommonComparison getOperator(string name)
		{
			foreach(CommonComparison cc in operatorCompList)
			{
				if(cc.Name == name)
					return cc;
			}
			return null;
		}
		public EnumComparison getEnumComparison(string enumName)
		{
			foreach(EnumComparison ec in enumCompList)
			{
				if(ec.EnumName == enumName)
					return ec;
			}
			return null;
		}
		/// <summary>
		/// Returns every entry with this Name, in file order. When there is none it returns null
		/// rather than an empty array, so callers test for null.
		/// </summary>
		public CommonComparison[] getCommonComparison(string name)
		{
			ArrayList al = new ArrayList();
			foreach(CommonComparison cc in commonCompList)
			{
				if(cc.Name == name)
				{
					al.Add(cc);
				}
			}
			if(al.Count == 0)
			{
				return null;
			}
			return (CommonComparison[])al.ToArray(typeof(CommonComparison));
		}
		/// <summary>
		/// Steps run in order: load the template, clear the temp folder, read department and person
		/// data, fill the DataSet, create and fill the .mdb, then zip it. An exception at any step
		/// before the database is written leaves no output.
		/// </summary>
		public void parseFile(string filePath,string parseDir)
		{
			//解析文件开始
			//清空所有数据
			persons = new ArrayList();
			myDS = LoadModel(this.templateDir);
			myDS.Clear();
			//删除文件
			try
			{
				// Cleanup is best effort. The first failure, such as a locked file or a non-empty
				// subfolder that Directory.Delete cannot remove, silently ends it.
				if(Directory.Exists(parseDir+"\\temp"))
				{
					string[] files = Directory.GetFiles(parseDir+"\\temp");
					foreach(string file in files)
					{
						File.Delete(file);
					}
					string[] directorys = Directory.GetDirectories(parseDir+"\\temp");
					foreach(string dir in directorys)
					{
						Directory.Delete(dir);
					}
				}
			}
			catch
			{

			}
			XmlDocument myDoc = new XmlDocument();
			myDoc.Load(filePath);
			// The text of DEPT becomes the DeptId of every Person built below.
			XmlNode dept = myDoc.SelectSingleNode("ROOT/RsjXmlPackage/DeptInfo/DEPT");
			string DeptID = dept.InnerText;
			ArrayList deptList = new ArrayList();//解析文件完毕，保存单位信息
			dept = myDoc.SelectSingleNode("ROOT/RsjXmlPackage/DeptInfo");
			// The department fields are flattened once, and the same list is given to every person
			// (see newPerson.DeptInfo below), so each person sees identical department values.
			getXmlNodes(myDoc,dept,deptList,"DeptInfo");
			XmlNode personInfo = myDoc.SelectSingleNode("ROOT/RsjXmlPackage/PersonInfo");
			XmlNodeList personNodes = personInfo.ChildNodes;
			// Every child of PersonInfo must be an element with an Action found in OPERATE. One
			// unknown Action stops the whole parse before anything is written.
			foreach(XmlElement personNode in personNodes)
			{
				string personID = personNode.GetAttribute("PersonID");
				string personTransID = personNode.GetAttribute("TransID");
				CommonComparison personOper=getOperator(personNode.GetAttribute("Action"));
				if(personOper!=null)
				{
					Person newPerson = new Person(personID,DeptID,personOper.Target,personTransID);
					newPerson.DeptInfo=deptList;
					// The person element's own name starts the path, so its leaf keys read
					// "ElementName|Child|...|Leaf".
					getXmlNodes(myDoc,personNode,newPerson.PersonInfo,personNode.Name);
					persons.Add(newPerson);
				}
				else
				{
					throw new Exception("解析错误:无法找到对应人员"+personID+"的操作！");
				}
			}
			myDS = fillDataToDataSet(myDS);

			string transName = Tools.getFileEscapeExtension(Path.GetFileName(filePath));

			// A new GUID name gives each run its own database file inside temp.
			string mdb_name = System.Guid.NewGuid()+".mdb";
			if(!Directory.Exists(parseDir+"\\temp"))
				Directory.CreateDirectory(parseDir+"\\temp");
			string fileName = parseDir+"\\temp\\"+mdb_name;
			//创建数据库结构
			try
			{
				if(mdb_name != null)
				{

					//创建新的数据库
					ADOX.Catalog myCatalog = new ADOX.CatalogClass();
					// ADOX creates an empty database file through the Jet 4.0 OLE DB provider, and
					// the same provider string is then used for the connection.
					myCatalog.Create("Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ fileName+ ";");
					myCatalog = null;
					
					accessConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ fileName+ ";";

					//加载数据
					oleDbConnection1 = getOleDbConnection();
					// oleDbConnection1 is null both after a successful run and after a failed one,
					// so a new connection is built here on each call.
					if (oleDbConnection1.State == ConnectionState.Closed)
					{
						try
						{
							oleDbConnection1.Open();
						}
						catch(Exception e)
						{
							throw e;
						}
					}
					OleDbCommand myOleDbCommand = null;
					//循环数据集中相应表
					foreach (DataTable dt in myDS.Tables)
					{
						// Two lists are built together: createSql holds each column with its type,
						// and rt holds only the column names, which every INSERT for this table
						// reuses. Table names are bracketed and column names are not.
						string createSql = "create table ["+ dt.TableName +"](";
						string rt = "";
						for (int i=0;i<dt.Columns.Count;i++)
						{
							if (i > 0)
							{
								createSql = createSql+",";
								rt += ",";
							}
							string colType = "";
							// Int32, String, DateTime and Decimal get matching Jet types, and any
							// other .NET type is stored as varchar(255).
							switch(dt.Columns[i].DataType.ToString())
							{
								case "System.Int32":
								{
									colType = " int";
									break;
								}
								case "System.String":
								{
									colType = " varchar(255)";
									break;
								}
								case "System.DateTime":
								{
									colType = " datetime";
									break;
								}
								case "System.Decimal":
								{
									// 不指定小数位数时Jet的decimal没有小数部分
									colType = " decimal(28,10)";
									break;
								}
								default:
								{
									colType = " varchar(255)";
									break;
								}
							}
							createSql = createSql+dt.Columns[i].ColumnName+colType;
							rt = rt + dt.Columns[i].ColumnName;
						}
						createSql = createSql+")";
					
						try
						{
							myOleDbCommand = new OleDbCommand(createSql,this.oleDbConnection1);
					
							myOleDbCommand.ExecuteNonQuery();
						}
						catch (Exception e)
						{
							throw e;

						}
						// One INSERT per row with positional "?" placeholders. OleDb binds
						// parameters by position, not by their "@p" names, so the values must be
						// added in the same order as rt.
						for (int j=0;j<dt.Rows.Count;j++)
						{
							string cmdText = "insert into ["+ dt.TableName +"] ("+ rt +") values (";
							myOleDbCommand = new OleDbCommand();
							for (int k = 0;k<dt.Columns.Count;k++)
							{
								if (k > 0)
								{
									cmdText = cmdText+",";
								}
								cmdText = cmdText + "?";
								OleDbParameter param = myOleDbCommand.Parameters.AddWithValue("@p"+k, dt.Rows[j][k]);
								// DateTime values get an explicit Date parameter type instead of
								// the type that AddWithValue would infer.
								if(dt.Rows[j][k] is DateTime)
									param.OleDbType = OleDbType.Date;
							}
							cmdText = cmdText+")"; 							
							try
							{
								myOleDbCommand.CommandText = cmdText;
								myOleDbCommand.Connection = this.oleDbConnection1;
						
								myOleDbCommand.ExecuteNonQuery();
							}
							catch (Exception e)
							{
								throw e;
							}
						}
					}
					// The connection is closed and dropped before zipping so the .mdb file is
					// released for the archive.
					if(myOleDbCommand != null)
						myOleDbCommand.Dispose();
					myOleDbCommand = null;
					oleDbConnection1.Close();
					oleDbConnection1.Dispose();
					oleDbConnection1 = null;

					//压缩文件
					ZipFile myZip = new ZipFile();
					// The archive goes straight into parseDir, while the .mdb stays in temp until
					// the next parseFile clears it.
					myZip.Zipname=parseDir+"\\"+transName+".zip";
					myZip.AddFile(fileName);
					myZip.Zip();
				}
			}
			catch(Exception e)
			{
				//出错时关闭数据库连接，不占用数据库文件
				if(oleDbConnection1 != null)
				{
					oleDbConnection1.Close();
					oleDbConnection1.Dispose();
					oleDbConnection1 = null;
				}
				throw e;
			}

		}
		/// <summary>
		/// Linear string membership test, used to keep the generated IDs unique within one fill.
		/// </summary>
		private bool isInArray(ArrayList al,string st)
		{
			foreach(string str in al)
			{
				if(str == st)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the first Attri whose Name matches, or null.
		/// </summary>
		private Attri getAttri(ArrayList al,string name)
		{
			foreach(Attri attri in al)
			{
				if(attri.Name == name)
					return attri;
			}
			return null;
		}
		/// <summary>
		/// For each person and each table, the inner loop emits rows where count indexes into
		/// fields that have several values. maxCount counts the columns that still have a value at
		/// count+1, and flag counts the columns filled from data or fixed values. A row is added
		/// only when flag is above zero. For example, if degree has two values and name has one: at
		/// count 0 both are filled, maxCount is 1 and flag is 2. At count 1 only degree is filled,
		/// name stays null and later becomes "", and maxCount is 0, so this second row is the last
		/// one.
		/// </summary>
		private DataSet fillDataToDataSet(DataSet myDS)
		{
			//填充数据库部分
			ArrayList idList = new ArrayList();
			ArrayList snList = new ArrayList();
			foreach(Person myPerson in persons)
			{
				//写唯一的人员ID
				DateTime d=DateTime.Now;
				// Every person gets a new Random seeded from the clock. The emp_id value is drawn
				// from 1 to 65534 and the dept_id value from 1 to 9998, since the upper bound of
				// Next is exclusive. The redraw loops keep both unique among the persons handled
				// in this call.
				Random ran = new Random((int)d.Ticks);
				string source = ran.Next(1,65535).ToString();
				string snsource = ran.Next(1,9999).ToString();
				while(isInArray(idList,source))
				{
					source = ran.Next(1,65535).ToString();
				}
				while(isInArray(snList,snsource))
				{
					snsource = ran.Next(1,9999).ToString();
				}
				snList.Add(snsource);
				idList.Add(source);
				foreach(DataTable dt in myDS.Tables)
				{
					bool rowEnd = true;
					int count = 0;
					while(rowEnd)
					{
						Object[] objs = new Object[dt.Columns.Count];
						int flag = 0;
						int maxCount = 0;
						for(int i=0;i<dt.Columns.Count;i++)
						{
							string fieldName = dt.Columns[i].ColumnName;
							// The table-qualified key, such as "EmpInfo|name", is what modelKeys
							// and some field Targets use.
							string uniqueFieldName = dt.TableName +"|"+ dt.Columns[i].ColumnName;
							switch(fieldName)
							{
								case "emp_id":
								{
									objs[i] = source;
									break;
								}
								case "dept_id":
								{
									objs[i] = snsource;
									break;
								}
								// modelKeys turns "Table|sort_index" into "Table|Key", and the
								// value comes from the field named by that key, searched in
								// department info first and then in person info. With no key the
								// slot stays null; with a key but no data it becomes "". This
								// column never raises flag on its own.
								case "sort_index":
								{
									Attri myAttri = getAttri(this.modelKeys,uniqueFieldName);
									if(myAttri == null)
										break;
									object hisAttri=myPerson.getDeptInfo(myAttri.Value);
									if(hisAttri!=null)
									{
										Attri[] actAttri = (Attri[])hisAttri;
										if(count >= actAttri.Length)
											break;
										objs[i] = actAttri[count].Value;
										if(count < actAttri.Length - 1)
											maxCount ++;
										break;
									}
									hisAttri=myPerson.getPersonInfo(myAttri.Value);
									if(hisAttri!=null)
									{
										Attri[] actAttri = (Attri[])hisAttri;
										if(count >= actAttri.Length)
											break;
										objs[i] = actAttri[count].Value;
										if(count < actAttri.Length - 1)
											maxCount ++;
										break;
									}
									objs[i]="";
									break;
								}
								case "implement_date":
								{
									// First day of the current month, built as year-month-1
									// without zero padding.
									objs[i]=DateTime.Now.Year+"-"+DateTime.Now.Month+"-1";
									break;
								}
								case "disable_date":
								{
									objs[i]="9999-12-31";
									break;
								}
								// Lookup order is department info by column name, person info by
								// column name, then both again by "Table|Column", then fixed
								// values. The first source that has the field wins, even when
								// count has passed its last value; the slot then stays null and no
								// later source is tried.
								default:
								{
									object hisAttri=myPerson.getDeptInfo(fieldName);
									
									if(hisAttri!=null)
									{
										Attri[] actAttri = (Attri[])hisAttri;
										if(count < actAttri.Length)
										{
											objs[i] = actAttri[count].Value;
											if(count < actAttri.Length - 1)
												maxCount ++;
											flag ++;	
										}

									}
									else
									{
										hisAttri=myPerson.getPersonInfo(fieldName);
										if(hisAttri!=null)
										{
											Attri[] actAttri = (Attri[])hisAttri;
											if(count < actAttri.Length)
											{
												objs[i] = actAttri[count].Value;
												if(count < actAttri.Length - 1)
													maxCount ++;
												flag ++;
											}
										}
										else
										{
											hisAttri = myPerson.getDeptInfo(uniqueFieldName);
											if(hisAttri!=null)
											{
												Attri[] actAttri = (Attri[])hisAttri;
												if(count < actAttri.Length)
												{
													objs[i] = actAttri[count].Value;
													if(count < actAttri.Length - 1)
														maxCount ++;
													flag ++;
												}
											}
											else
											{
												hisAttri=myPerson.getPersonInfo(uniqueFieldName);
												if(hisAttri!=null)
												{
													Attri[] actAttri = (Attri[])hisAttri;
													if(count < actAttri.Length)
													{
														objs[i] = actAttri[count].Value;
														if(count < actAttri.Length - 1)
															maxCount ++;
														flag ++;
													}
												}
												else
												{
													// The SysInfo fixed values and the stat columns
													// raise flag, so such tables get a row even when no
													// person data matched. The stat column receives the
													// OPERATE Target chosen for the person's Action.
													switch(uniqueFieldName)
													{
														case "SysInfo|格式文件":
														{
															objs[i] = "个人全信息上报.FS";
															flag++;
															break;
														}
														case "SysInfo|工作日期":
														{
															objs[i] = DateTime.Now.Year+"-"+DateTime.Now.Month+"-1";
															flag++;
															break;
														}
														case "SecInfo|stat":
														case "EmpInfo|stat":
														case "DeptInfo|stat":
														{
															objs[i] = myPerson.Oper;
															flag++;
															break;
														}
														default:
														{
															objs[i]="";
															break;
														}
													}
												}
											}
										}
									}
					
									break;
								}
							}
						}

						// The state column is forced to 0, and a sort_index that Tools.isDate
						// accepts is replaced by the result of Tools.parseDateToInt. Other values
						// are converted to their column type, and the (string) casts rely on data
						// slots holding strings from Attri.Value. A value that does not parse,
						// such as "12a" in an Int32 column, stops the whole parse with a message
						// naming Table|Column.
						if(flag>0)
						{
							for(int i = 0;i < dt.Columns.Count;i++)
							{
								if(dt.Columns[i].ColumnName == "state")
								{
									objs[i] = 0;
								}
								else if(dt.Columns[i].ColumnName == "sort_index" && objs[i] != null && Tools.isDate(objs[i].ToString()))
								{
									objs[i] = Tools.parseDateToInt((string)objs[i]);
								}
								else
								{
									switch(dt.Columns[i].DataType.ToString())
									{
										case "System.Int32":
										{
											// An unfilled slot (null) is empty, as "" is.
											if(objs[i] == null || ((string)objs[i]) == "")
												objs[i] = null;
											else
											{
												try
												{
													objs[i] = int.Parse(objs[i].ToString());
												}
												catch
												{
													throw new Exception(dt.TableName+"|"+dt.Columns[i].ColumnName+"字段数据为空或者不正确！");
												}
											}
											break;
										}
										case "System.String":
										{
											//可能包括Null值得情况
											if(objs[i]!=null)
												objs[i] = objs[i].ToString();
											else
												objs[i] = "";
											break;
										}
										case "System.DateTime":
										{
											if(objs[i] == null || ((string)objs[i]) == "")
												objs[i] = null;
											else
											{
												try
												{
													// Date keeps only the day and drops any time part.
													objs[i] = DateTime.Parse(objs[i].ToString()).Date;
												}
												catch
												{
													throw new Exception(dt.TableName+"|"+dt.Columns[i].ColumnName+"字段数据为空或者不正确！");
												}
											}
											break;
										}
										case "System.Decimal":
										{
											if(objs[i] == null || ((string)objs[i]) == "")
												objs[i] = null;
											else
											{
												try
												{
													// decimal.Parse follows the current culture's number
													// format.
													objs[i] = decimal.Parse(objs[i].ToString());
												}
												catch
												{
													throw new Exception(dt.TableName+"|"+dt.Columns[i].ColumnName+"字段数据为空或者不正确！");
												}
											}
											break;
										}
										default:
										{
											// An unfilled slot stays null, an empty value.
											if(objs[i]!=null)
												objs[i] = objs[i].ToString();
											break;
										}
									}
								}
							}
							dt.Rows.Add(objs);
						}
						// Once no column has a value past count, this table is done for the
						// person. While maxCount is above zero, the loop keeps going even for
						// counts whose row had flag 0 and was not added.
						if(maxCount == 0)
						{
							rowEnd = false;
						}
						else
						{
							rowEnd = true;
							count ++;
						}
					}
				}
			}
			//删除无记录Table
			ArrayList ial = new ArrayList();
			// A table is kept if any cell of any row is non-empty once turned into a string;
			// DBNull gives "". A table with a state column and at least one row is therefore
			// always kept, because state holds 0.
			foreach(DataTable dt in myDS.Tables)
			{
				//是否有数据；
				int flag = 0;
				foreach(DataRow dr in dt.Rows)
				{
					for(int i=0;i<dt.Columns.Count;i++)
					{
						if(dr[i].ToString()!="")
							flag++;
					}
				}
				if(flag == 0)
					ial.Add(dt);
			}
			// Tables are removed only after the scan, because changing the Tables collection while
			// looping over it throws.
			foreach(DataTable dr in ial)
			{
				myDS.Tables.Remove(dr);
			}
			return myDS;
		}
		/// <summary>
		/// Every child of Root/FeedbackFrame with at least one child becomes an empty table named
		/// by its Name attribute. modelKeys is cleared first so keys from an earlier template do
		/// not linger.
		/// </summary>
		private DataSet LoadModel(string path)
		{
			if(!File.Exists(path))
			{
				throw new FileNotFoundException("上报模版文件路径"+path+"不存在,请核查！");
			}
			XmlDocument myDoc = new XmlDocument();
			myDoc.Load(path);
			DataSet myDS = new DataSet();
			XmlNode root =  myDoc.SelectSingleNode("Root/FeedbackFrame");
			XmlNodeList personInfos = root.ChildNodes;
			modelKeys.Clear();
			foreach(XmlElement node in personInfos)
			{
				DataTable myDT = getTable(node,node.GetAttribute("Name"));
				if(myDT!=null)
				{
					myDS.Tables.Add(myDT);
				}
			}
			return myDS;
		}
		/// <summary>
		/// Each child element is a column: Name, a .NET type name in Type that is resolved with
		/// Type.GetType (such as "System.Int32"), and an optional Key. In table EmpInfo, a
		/// sort_index column with Key "birth" adds "EmpInfo|sort_index" -&gt; "EmpInfo|birth" to
		/// modelKeys.
		/// </summary>
		private DataTable getTable(XmlElement node,string tableName)
		{
			XmlNodeList children = node.ChildNodes;
			if(children.Count < 1)
			{
				return null;
			}
			DataTable dt = new DataTable(tableName);
			for(int i = 0;i<children.Count;i++)
			{
				string columnName = ((XmlElement)children[i]).GetAttribute("Name");
				string keyAttri = ((XmlElement)children[i]).GetAttribute("Key");
				string typeAttri =((XmlElement)children[i]).GetAttribute("Type");
				if(keyAttri!="")
				{
					Attri attri = new Attri();
					attri.Name=tableName+"|"+columnName;
					attri.Value=tableName+"|"+keyAttri;
					this.modelKeys.Add(attri);
				}
				dt.Columns.Add(new DataColumn(columnName,System.Type.GetType(typeAttri)));
			}
			return dt;
		}
		/// <summary>
		/// Depth-first walk that adds "|"+child name to the path at each level. For
		/// &lt;P&gt;&lt;Base&gt;&lt;Sex&gt;1&lt;/Sex&gt;&lt;/Base&gt;&lt;/P&gt; the text leaf key
		/// is "P|Base|Sex". If BASE has that key and an enum table named "Sex" exists, "1" is
		/// translated through it, and the result is stored under the first BASE entry's Target.
		/// Without an enum table the raw value is stored. XML attributes are not child nodes, so
		/// they are never collected.
		/// </summary>
		private void getXmlNodes(XmlDocument xmlDoc,XmlNode node,ArrayList al,string nodeName)
		{
			if(!node.HasChildNodes)
			{
				Attri attri = new Attri();
				// Leaf text nodes arrive with a path like "PersonInfo|A|B|#text"; dropping the
				// last segment leaves "PersonInfo|A|B", the key looked up in the BASE comparison
				// list. A node name without "|" is an element with no children: it has no fields.
				if(nodeName.IndexOf("|") == -1)
					return;
				attri.Name = nodeName.Substring(0,nodeName.LastIndexOf("|"));
				attri.Value = node.Value;
				if(attri.Value == null || attri.Value == "")
					return;
				// Empty text values are skipped above, so only non-empty values reach this
				// mapping.
				object coms = getCommonComparison(attri.Name);
				if(coms!=null)
				{
					CommonComparison[] cpcs = (CommonComparison[])coms;
					if(cpcs.Length >= 1)
					{
						//存在对应字段
						//查找相应对照方法
						EnumComparison ec = getEnumComparison(node.ParentNode.Name);
						// If an enum table exists but holds no entry for this value, nothing is
						// added for the field.
						if(ec != null)
						{
							coms = ec.getComparison(attri.Value);
							if(coms!=null)
							{
								CommonComparison[] cpcsec = (CommonComparison[])coms;
								if(cpcsec.Length >= 1)
								{
									//对照列表里找到满足要求的值
									Attri collegeAttri = getAgentAttri(cpcsec,xmlDoc,node);
									// When no candidate's conditions hold, nothing is added.
									if(collegeAttri == null)
										return;
									collegeAttri.Name = cpcs[0].Target;
									al.Add(collegeAttri);
									return;
								}
							}
						}
						else
						{
							attri.Name = cpcs[0].Target;
							al.Add(attri);
						}
					}
				}
				return;
			}
			// Child elements and text nodes both recurse; only nodes without children produce
			// values.
			XmlNodeList childNode = node.ChildNodes;
			foreach(XmlNode xn in childNode)
			{
				string newNodeName = nodeName + "|"+xn.Name;
				getXmlNodes(xmlDoc,xn,al,newNodeName);
			}
		}
		
		/// <summary>
		/// Checks the candidates in file order and returns the first one whose Agent is empty or
		/// whose every "path=value" condition holds. The result carries only Value, and the caller
		/// sets Name.
		/// </summary>
		private Attri getAgentAttri(CommonComparison[] cps,XmlDocument xmlDoc,XmlNode node)
		{
			Attri returnAttri = null;
			foreach(CommonComparison cp in cps)
			{
				if(cp.Agent != "")
				{
					// Conditions are separated by ";". A piece that does not split on "=" into
					// exactly two parts is never counted, so the candidate that contains it is
					// rejected.
					string[] agentCps = Tools.getSplitString(cp.Agent,";");
					int flag = 0;
					foreach(string agentCp in agentCps)
					{
						string[] a = agentCp.Split('=');
						if(a.Length == 2)
						{
							a[0] = a[0].Replace("|","/");
							XmlNode eleNode;
							// "#LOCALNODE#|Type=2" becomes the path "Type", taken from the element
							// that contains the value's element, because node is the text node.
							// The condition holds when that Type node's text is "2". Paths without
							// the prefix are evaluated from the document root.
							if(a[0].StartsWith("#LOCALNODE#"))
							{
								int index = a[0].IndexOf("/");
								string nodeExpress = a[0];
								nodeExpress = nodeExpress.Substring(index+1);
								XmlNode parentNode = node.ParentNode.ParentNode;
								if(index!=-1)
								{
									eleNode = parentNode.SelectSingleNode(nodeExpress);
								}
								else
								{
									throw new Exception("系统对照文件 #LOCALNODE#语句处有问题");
								}
							}
							else
							{
								eleNode = xmlDoc.SelectSingleNode(a[0]);
							}
							// A path that selects nothing leaves eleNode null: the condition
							// does not hold.
							if(eleNode != null && eleNode.InnerText == a[1])
							{
								flag ++;
							}
						}
					}
					if(flag != agentCps.Length)
					{
						continue;
					}
					else
					{
						returnAttri = new Attri();
						returnAttri.Value = cp.Target;
						break;
					}
				}
				else
				{
					returnAttri = new Attri();
					returnAttri.Value = cp.Target;
					break;
				}
			}
			return returnAttri;
		}
		
		/// <summary>
		/// 获取访问Access数据库的OleDbConnection。
		/// </summary>
		/// <returns></returns>
		private OleDbConnection getOleDbConnection()
		{
			if (this.oleDbConnection1 == null)
			{
				if(accessConnectionString !=""&&accessConnectionString !=null)
				{
					this.oleDbConnection1 = new OleDbConnection(this.accessConnectionString);
					return this.oleDbConnection1;
				}
				else
				{
					return null;
				}
			}
			else
			{
				//如果数据库处于关闭状态，重新连接数据库
				if (this.oleDbConnection1.State == ConnectionState.Closed)
				{
					this.oleDbConnection1 = new OleDbConnection(this.accessConnectionString);
					return this.oleDbConnection1;
				}
				return this.oleDbConnection1;
			}
		}
	}
	/// <summary>
	/// One mapping row from the comparison file. Name is the lookup key (a node path or a raw
	/// value), Target the replacement, and Agent an optional list of conditions for getAgentAttri.
	/// </summary>
	public class CommonComparison
	{
		private string name;
		private string target;
		private string value;
		private string agent;
		public string Name
		{
			get{return name;}
			set{name = value;}
		}
		public string Target
		{
			get{return target;}
			set{target = value;}
		}
		public string Value
		{
			get{return this.value;}
			set{this.value = value;}
		}
		public string Agent
		{
			get{return agent;}
			set{agent = value;}
		}
		public CommonComparison()
		{

		}
	}
	/// <summary>
	/// Translation table for one kind of raw value. Several entries with the same Name but
	/// different Agents let one raw value map to different targets depending on other nodes.
	/// </summary>
	public class EnumComparison
	{
		private string enumName;
		private string target;
		private ArrayList compList;
		public string EnumName
		{
			get{return enumName;}
			set{enumName = value;}
		}
		public string Target
		{
			get{return target;}
			set{target = value;}
		}
		public EnumComparison(string enumName,string target)
		{
			this.enumName = enumName;
			this.target = target;
			compList = new ArrayList();
		}
		public void Add(CommonComparison cc)
		{
			compList.Add(cc);
		}
		public void Add(string name,string target,string value,string agent)
		{
			CommonComparison cc = new CommonComparison();
			cc.Name = name;
			cc.Target = target;
			cc.Value = value;
			cc.Agent = agent;
			compList.Add(cc);
		}
		/// <summary>
		/// Returns all entries for a raw value in file order, or null when there is none.
		/// </summary>
		public CommonComparison[] getComparison(string name)
		{
			ArrayList al = new ArrayList();
			foreach(CommonComparison cc in compList)
			{
				if(cc.Name == name)
				{
					al.Add(cc);
				}
			}
			if(al.Count == 0)
			{
				return null;
			}
			return (CommonComparison[])al.ToArray(typeof(CommonComparison));
		}
	}
	/// <summary>
	/// One PersonInfo child: Oper holds the OPERATE Target, PersonInfo holds its flattened fields,
	/// and DeptInfo holds the department list shared with the other persons.
	/// </summary>
	public class Person
	{
		private string personID;
		private string deptID;
		private string oper;
		private string transID;
		private ArrayList personInfo;
		private ArrayList deptInfo;
		public string PersonId
		{
			get{return personID;}
			set{personID = value;}
		}
		public string DeptId
		{
			get{return deptID;}
			set{deptID = value;}
		}
		public string Oper
		{
			get{return oper;}
			set{oper = value;}
		}
		public ArrayList PersonInfo
		{
			get{return personInfo;}
			set{personInfo = value;}
		}
		public ArrayList DeptInfo
		{
			get{return deptInfo;}
			set{deptInfo = value;}
		}
		public string TransId
		{
			get{return transID;}
			set{transID = value;}
		}
		public Person(string personID,string deptID,string oper,string transID)
		{
			this.personID = personID;
			this.deptID = deptID;
			this.oper = oper;
			this.transID = transID;
			this.personInfo = new ArrayList();
			this.deptInfo = new ArrayList();
		}
		public void AddPersonInfo(string name,string value)
		{
			Attri myAttri = new Attri();
			myAttri.Name=name;
			myAttri.Value = value;
			personInfo.Add(myAttri);
		}
		public void AddDeptInfo(string name,string value)
		{
			Attri myAttri = new Attri();
			myAttri.Name=name;
			myAttri.Value = value;
			deptInfo.Add(myAttri);
		}
		/// <summary>
		/// Returns all values with this name in the order they were added, or null. Repeated fields
		/// become arrays that fillDataToDataSet spreads across rows by index.
		/// </summary>
		public Attri[] getPersonInfo(string name)
		{
			ArrayList al = new ArrayList();
			foreach(Attri myAttri in personInfo)
			{
				if(myAttri.Name == name)
					al.Add(myAttri);
			}
			if(al.Count == 0)
			{
				return null;
			}
			return (Attri[])al.ToArray(typeof(Attri));
		}
		public Attri[] getDeptInfo(string name)
		{
			ArrayList al = new ArrayList();
			foreach(Attri myAttri in deptInfo)
			{
				if(myAttri.Name == name)
					al.Add(myAttri);
			}
			if(al.Count == 0)
			{
				return null;
			}
			return (Attri[])al.ToArray(typeof(Attri));
		}
	}
	/// <summary>
	/// Name/value pair used for field values (Name is a BASE Target) and for modelKeys
	/// ("Table|Column" to "Table|Key").
	/// </summary>
	public class Attri
	{
		private string name;
		private string value;
		public string Name
		{
			get{return name;}
			set{name = value;}
		}
		public string Value
		{
			get{return this.value;}
			set{this.value = value;}
		}
		public Attri()
		{

		}
	}
}
