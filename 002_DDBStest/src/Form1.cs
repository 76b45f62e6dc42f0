/*
 * Opens a sharded RavenDB document store from an XML shard list and prints every stored Sample
 * into a multiline text box when the window loads. InitStore reads Shard_config.xml next to the
 * executable, builds one DocumentStore per listed shard keyed by its name, and wraps them in a
 * ShardedDocumentStore that routes each Sample by its Shard property. The store field is shared
 * state: it must be built before ReadSamples or WriteSamples open sessions on it, and Dispose
 * releases it with the form. All output goes through WriteLogLine into the log text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Raven.Client;
using Raven.Client.Document;
using Raven.Client.Shard;

namespace DDBS_test
{
    public class Form1 : Form
    {
        private Dictionary<string, IDocumentStore> shardStores;
        private Shards shards;
        private ShardStrategy shardStrategy;

        /// <summary>
        /// The sharded store is built last in InitStore and is null until then, which is why
        /// Dispose checks it before disposing.
        /// </summary>
        private IDocumentStore store;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // InitStore must run first, because ReadSamples opens a session on the store that it
            // creates.
            InitStore();
            ReadSamples();
        }

        private void ReadSamples()
        {
            WriteLogLine("--------------------- ReadSamples ---------------------");
            using (IDocumentSession session = store.OpenSession())
            {
                // Any exception from the query lands in the catch below, for example when no shard
                // server answers, so loading the form does not fail; in that case nothing from the
                // query is printed.
                try
                {
                    // Retrieve all the samples from all shards
                    Sample[] samples = session.Query<Sample>().ToArray();
                    foreach (Sample sample in samples)
                    {
                        WriteLogLine(sample.ToString());
                    }
                }
                catch
                {
                    WriteLogLine("--offline--");
                }

            }
        }

        private void WriteSamples()
        {
            WriteLogLine("--------------------- WriteSamples ---------------------");
            using (IDocumentSession session = store.OpenSession())
            {
                // Create a new sample in shard JG
                Sample sample = new Sample("TestSample1", "JG", new List<Peak> { new Peak(1, 1), new Peak(1, 1), new Peak(1, 1), new Peak(1, 1), new Peak(1, 1) });
                // Create a new sample in shard JG1
                Sample sample2 = new Sample("TestSample2", "JG1", new List<Peak> { new Peak(2, 2), new Peak(2, 2), new Peak(2, 2), new Peak(2, 2), new Peak(2, 2) });
                // tell RavenDB that we want to save these objects and save the changes
                session.Store(sample);
                
                session.Store(sample2);
                // SaveChanges sends both documents in one call, and the strategy places each on
                // the store whose config Name equals its Shard value, here "JG" and "JG1".
                session.SaveChanges();
                WriteLogLine(sample.ToString());
                WriteLogLine("Sample saved.");
                WriteLogLine(sample2.ToString());
                WriteLogLine("Sample saved.");
            }
        }


        private void WriteLog(string text)
        {
            this.log.AppendText(text);
        }
        private void WriteLogLine(string text)
        {
            // CRLF is the line break that a multiline Windows TextBox displays.
            WriteLog(text + "\r\n");
        }

        private void InitStore()
        {
            // The root element of the file must deserialize to Shards; a missing file makes the
            // StreamReader throw before any store exists.
            XmlSerializer mySerializer = new XmlSerializer(typeof(Shards));

            // To read the file, 
            // create a StreamReader.
            using (TextReader r = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "\\Shard_config.xml"))
            {
                // Call the Deserialize method and cast to the object type.
                shards = (Shards)mySerializer.Deserialize(r);



                r.Close();
            }


            shardStores = new Dictionary<string, IDocumentStore>();
            foreach (Shard item in shards.ShardList)
            {
                // The keys are the shard names that Sample.Shard values must match; a duplicate
                // Name in the config makes Add throw ArgumentException.
                shardStores.Add(item.Name, new DocumentStore()
                {

                    Url = item.URL,
                    DefaultDatabase = item.DB
                });
            }


            // Sharding on s.Shard means a Sample whose Shard is "JG" is stored through the
            // dictionary entry keyed "JG".
            shardStrategy = new ShardStrategy(shardStores)
                // shard by the sample's shard
                .ShardingOn<Sample>(s => s.Shard);
            // Parallel access sends a query to every shard at once and merges the results, which
            // is how ReadSamples sees samples from all shards.
            shardStrategy.ShardAccessStrategy = new ParallelShardAccessStrategy();
            // The handler returns true only when the failing request carries a query and false for
            // other requests such as writes; the access strategy uses this result to decide how
            // the error is handled.
            shardStrategy.ShardAccessStrategy.OnError += (failingCommands, requestData, exception) =>
          {
              if (requestData.Query == null)
                  return false;
              return true;

          };
            // Initialize is called once here, and all sessions are opened on the initialized
            // sharded store.
            store = new ShardedDocumentStore(shardStrategy).Initialize();
        }

       


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The store holds connections to the shard servers, so it is disposed together with
            // the form.
            if (disposing && (store != null))
            {
                store.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Nur - nicht den Code dieser Methode im Code-Editor bearbeiten.

        /// <summary>
        /// The Load handler is wired here, and that is what triggers Form1_Load when the window
        /// first shows.
        /// </summary>
        private void InitializeComponent()
        {
            this.log = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // log
            // 
            this.log.Location = new System.Drawing.Point(13, 13);
            this.log.Multiline = true;
            this.log.Name = "log";
            this.log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.log.Size = new System.Drawing.Size(1103, 372);
            this.log.TabIndex = 0;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1128, 525);
            this.Controls.Add(this.log);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();




        }

        #endregion

        private System.ComponentModel.IContainer components = null;



        /// <summary>
        /// A multiline, vertically scrolling text box that receives all log output.
        /// </summary>
        private TextBox log;
    }
}
