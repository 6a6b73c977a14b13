/*
 * A Windows Forms test window with two buttons. Each button logs in to a remote report service
 * over HTTP and then runs one workflow. The first opens a paged data view with a list parameter,
 * writes every page into the text box as tab-separated rows, then closes the view. The second
 * opens a report, exports it as an Excel 2007 workbook into a local file, then removes the report
 * from the session. Each handler creates its own CookieContainer and passes it to every
 * RemoteInvoker call, so all calls in one click share the session cookies set by login.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace HttpRequestTest
{
    /// <summary>
    /// Description of Form1.
    /// </summary>
    public class Form1 : Form
    { 
        public Form1()
        {  
           InitializeComponent();
        }
        
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button2;
        /// <summary>
        /// The components container is never assigned in InitializeComponent, so only the base
        /// disposal does real work here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        void button1_Click(object sender, EventArgs e)
        {
              //登录 
              CookieContainer myCookieContainer = new CookieContainer(); 
              //服务地址
              String serviceUrl = "http://localhost:8060/smartbi";
              //登陆
              object loginResult = RemoteInvoker.invokeMethod(myCookieContainer,serviceUrl,"UserService","login",new string[]{"admin","YOUR_PASSWORD"});
              // invokeMethod yields null on any failure or a nonzero retCode, and a JSON true
              // result prints as "True".
              if(loginResult != null && loginResult.ToString().Equals("True"))
              {
                MessageBox.Show("登录成功");
              }
              else
              {
                  MessageBox.Show("登录失败");
                  // Later calls reuse this container's cookies, so nothing further is tried after
                  // a failed login.
                  return;
              }
              
            //打开列表对话框报表
              String resId = "I2c94907127855da201278df551b62602";
              //参数
              String paramId="OutputParameter.I2c94907127855da201278df551b62602.产品名称参数_列表对话框";
              // Several choices travel as one comma-separated string in a single parameter value.
              String paramValue ="牛奶,花生,饼干,猪肉,汽水";
              // The parameter list becomes a JSON array of {id, value} objects that is passed as
              // one string argument, so invokeMethod encodes it again inside the outer argument
              // array.
              JObject param = new JObject();
              param["id"]=paramId;
              param["value"]=paramValue;
              JArray paras = new JArray();
              paras.Add(param);
              //将参数转成JSON格式
              String paramsInfo = JsonConvert.SerializeObject(paras);
              //设置每次请求的行数（分页大小）
              int pageSize = 2;
              //允许返回空数据
              bool allowEmpty = true;
              //执行操作
              JObject resultInfo = (JObject)RemoteInvoker.invokeMethod(myCookieContainer,serviceUrl,"BusinessViewService","openLoadDataView",new Object[]{resId, paramsInfo, pageSize, allowEmpty}); 
              // Null means the call failed or the server returned a nonzero retCode.
              if(resultInfo == null)
              {
                  MessageBox.Show("打开失败");
                  return;
              }

              // clientId identifies the open view on the server for the loadViewData and
              // closeLoadDataView calls.
              String clientId = (String)resultInfo["clientId"];
              int totalRowCount = (int)resultInfo["totalRowCount"];
              JArray fieldNames = (JArray)(resultInfo["fieldNames"]);
              String labels = "";
              for (int i = 0; i < fieldNames.Count; i++) {
                  labels += fieldNames[i].ToString() + "\t";
              };
              // The first line of output is the tab-separated field names.
              textBox1.AppendText(labels + "\n");

              // Ceiling division: 5 rows with pageSize 2 give 2 + 1 = 3 pages, 4 rows give 2, and
              // 0 rows give 0, which skips the loop.
              int pageCount = totalRowCount / pageSize + (totalRowCount % pageSize == 0 ? 0 : 1);
              // The finally block closes the server-side view with clientId even if loading a page
              // throws.
              try
              {
                  // Page indexes start at 0 and are sent as the second argument of loadViewData.
                  for (int i = 0; i < pageCount; i++) {
                      //加载数据
                     JArray dataRows =  (JArray)RemoteInvoker.invokeMethod(myCookieContainer,serviceUrl,"BusinessViewService","loadViewData",new object[]{clientId, i});
                     if(dataRows == null)
                     {
                         MessageBox.Show("加载数据失败");
                         // Stops reading the remaining pages, but the finally block still runs.
                         break;
                     }
                     for (int j = 0; j < dataRows.Count; j++) {
                         String row = "";
                         JArray cells = (JArray)dataRows[j];
                         for (int k = 0; k < cells.Count; k++) {
                             // Every cell is followed by a tab, including the last one in the row.
                             row += (String)cells[k] + "\t";
                         };                    
                         textBox1.AppendText(row + "\n");
                     };  
                  };
              }
              finally
              {
                  //关闭数据加载句柄
                  RemoteInvoker.invokeMethod(myCookieContainer,serviceUrl,"BusinessViewService","closeLoadDataView",new object[]{clientId});
              }
             
        }
        /// <summary>
        /// Creates and lays out the two buttons and the multiline text box, and wires each button's
        /// Click event to its handler.
        /// </summary>
        void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "开始测试";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.textBox1.Location = new System.Drawing.Point(12, 41);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(260, 208);
            this.textBox1.TabIndex = 1;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(113, 12);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "测试下载";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        /// <summary>
        /// Uses the same login steps as button1_Click, then exports a report to a file.
        /// </summary>
        void button2_Click(object sender, EventArgs e)
        {
            //登录 
              CookieContainer myCookieContainer = new CookieContainer(); 
              //服务地址
              String serviceUrl = "http://localhost:8060/smartbi";
              //登陆
              object loginResult = RemoteInvoker.invokeMethod(myCookieContainer,serviceUrl,"UserService","login",new string[]{"admin","YOUR_PASSWORD"});
              if(loginResult != null && loginResult.ToString().Equals("True"))
              {
                MessageBox.Show("登录成功");
              }
              else
              {
                  MessageBox.Show("登录失败");
                  return;
              }
              
            //导出例子
              String reportId = "I2c94908d162343520116234cb928003d";
              //打开报表
              JObject obj = (JObject)RemoteInvoker.invokeMethod(myCookieContainer,serviceUrl,"ClientReportService","openQuery",new string[]{reportId});
              if(obj == null)
              {
                  MessageBox.Show("打开失败");
                  return;
              }
              //报表信息
              JObject reportInfo = (JObject)(obj["reportBean"]);    
              //得到ClientReport对象
              String clientId = (String)obj["clientId"];
              //执行
              String url = serviceUrl +"/vision/ExportServlet"+"?delimiter=,&type=EXCEL2007&clientId="+clientId;
              // The export URL requests an EXCEL2007 file for the report held under clientId, and
              // FileMode.Create overwrites any existing file at this path.
              FileStream fs = new FileStream(@"E:\11.xlsx",FileMode.Create,FileAccess.Write);
              try
              {
                  RemoteInvoker.InvokeBIOfficeDownload(myCookieContainer, url,"post", fs);
              }
              finally
              {
                  // Closing here releases the file even when the download throws, and that
                  // exception still propagates from this handler.
                  fs.Close();   
                  // Releases the server-side report held under clientId, whether or not the
                  // download succeeds.
                  RemoteInvoker.invokeMethod(myCookieContainer,serviceUrl,"ClientReportService","removeFromSession",new string[]{clientId});
              }
        }
    }
}
